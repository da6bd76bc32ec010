/*
 * Holds two in-memory catalogs keyed by string: one of database connection settings, and one of
 * app functions that maps each function key to its database, phase and table plus caching and
 * async flags. Both catalogs start with built-in entries from their constructors. Initialize
 * empties a catalog, and Load fills or overlays it from a JSON object whose property values are
 * the entries. Whether Initialize runs before Load decides whether the built-in entries survive.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Newtonsoft.Json.Linq;

namespace vStock.Common.Services
{
    /// <summary>
    /// Catalog of database settings keyed by DbName, so a lookup by name yields the URL, key and
    /// secret for that database.
    /// </summary>
    public class DbApps:Dictionary <string,DbApp>
    {
        /// <summary>
        /// Seeds the one built-in entry, which is the only one that carries an ApiUrl.
        /// </summary>
        public DbApps()
        {
            var vstockMain = new DbApp() { ApiUrl = "https://parse-app.example/1/", DbName = "PersonalStock", ApiKey="YOUR_API_KEY" ,ApiSecret= "YOUR_API_SECRET" };
            this.Add(vstockMain.DbName, vstockMain);
        }
        public void Initialize()
        {
            Clear();
        }
        /// <summary>
        /// Adds one entry per property value without clearing first, so a DbName already present,
        /// such as the seeded PersonalStock when Initialize has not run, makes Add throw. Every
        /// value needs NomeDb, Key and Secret, and ApiUrl stays null on loaded entries.
        /// </summary>
        public void Load(string data)
        {
            var allItems = JObject.Parse(data);

            foreach (var item in allItems.Values())
            {
                var portale = new DbApp() { DbName = item["NomeDb"].ToString(),ApiKey= item["Key"].ToString(), ApiSecret= item["Secret"].ToString() };
                this.Add(portale.DbName, portale);
            }

        }

    }
    /// <summary>
    /// Catalog of function settings keyed by a function name such as Log or Prezzi.
    /// </summary>
    public class FunzionalitaApp : Dictionary<string, FunzioneApp>
    {
       
        public void Initialize()
        {
            Clear();
        }
        /// <summary>
        /// Merges entries from the JSON object's property values by their Key field: a known key is
        /// updated in place and an unknown key is added.
        /// </summary>
        public void Load(string data)
        {
            var allItems = JObject.Parse(data);

            foreach (var item in allItems.Values())
            {
                // With no match the result is a default pair whose Value is null, which selects
                // the insert branch below.
                var fun = this.Where(v => v.Key == item["Key"].ToString()).FirstOrDefault();

                if (fun.Value != null)
                {
                    // A field absent from the item keeps its current value; for example
                    // {"Key":"Log","IsAsync":"N"} sets the seeded Log entry's IsAsync to false and
                    // leaves its names and table unchanged.
                    fun.Value.AppDb = item["AppDb"] != null ? item["AppDb"].ToString() : fun.Value.AppDb;
                    fun.Value.NomeDb = item["NomeDb"] != null ? item["NomeDb"].ToString() : fun.Value.NomeDb;
                    fun.Value.NomeFase = item["NomeFase"] != null ? item["NomeFase"].ToString() : fun.Value.NomeFase;
                    fun.Value.NomeFunzione = item["NomeFunzione"] != null ? item["NomeFunzione"].ToString() : fun.Value.NomeFunzione;
                    fun.Value.NomeTabella = item["NomeTabella"] != null ? item["NomeTabella"].ToString() : fun.Value.NomeTabella;

                    // IsAsync is true only for the exact text S; any other present value gives
                    // false.
                    fun.Value.IsAsync = item["IsAsync"] != null? item["IsAsync"].ToString() == "S":fun.Value.IsAsync;
                    fun.Value.DurataCaching = item["DurataCaching"] != null ? item["DurataCaching"].ToString(): fun.Value.DurataCaching;
                    fun.Value.MinDataCaching = item["MinDataCaching"] != null ? int.Parse(item["MinDataCaching"].ToString()) : fun.Value.MinDataCaching;
                    // Unlike the fields above, DataVersion and BatchCode reset to 0 and Unknown
                    // when the item omits them.
                    fun.Value.DataVersion = item["DataVersion"] != null ? item["DataVersion"].ToString() : "0";
                    fun.Value.BatchCode = item["BatchCode"] != null ? item["BatchCode"].ToString() : "Unknown";

                    this[fun.Key] = fun.Value;
                }
                else
                {
                    // A new entry needs AppDb, NomeDb, NomeFase, NomeFunzione, NomeTabella and
                    // IsAsync. The caching and version fields fall back to the constructor's
                    // defaults, and BatchCode falls back to Unknown.
                    var funzione = new FunzioneApp();
                    funzione.AppDb = item["AppDb"].ToString();
                    funzione.NomeDb = item["NomeDb"].ToString();
                    funzione.NomeFase = item["NomeFase"].ToString();
                    funzione.NomeFunzione = item["NomeFunzione"].ToString();
                    funzione.NomeTabella = item["NomeTabella"].ToString();

                    funzione.IsAsync = item["IsAsync"].ToString() == "S";
                    funzione.DurataCaching = item["DurataCaching"] != null ? item["DurataCaching"].ToString() : "N/D";
                    // MinDataCaching goes through int.Parse, so a present value must be an integer
                    // string.
                    funzione.MinDataCaching = item["MinDataCaching"] != null ? int.Parse(item["MinDataCaching"].ToString()) : 0;
                    funzione.DataVersion = item["DataVersion"] != null ? item["DataVersion"].ToString() : "0";
                    funzione.BatchCode = item["BatchCode"] != null ? item["BatchCode"].ToString() : "Unknown";
                    this.Add(item["Key"].ToString(), funzione);
                }

            }

        }

        /// <summary>
        /// Seeds the built-in functions, all on the PersonalStock database; Settings and InfoDevice
        /// are the only synchronous ones.
        /// </summary>
        public FunzionalitaApp() :
            base()
        {

            Add("Settings", new FunzioneApp() { NomeFunzione = "Settings", NomeFase = "Setting", AppDb = "PersonalStock", NomeDb = "PersonalStock", NomeTabella = "PS_Settings", IsAsync=false });
            Add("InfoDevice", new FunzioneApp() { NomeFunzione = "InfoDevice", NomeFase = "InfoDevice", AppDb = "PersonalStock", NomeDb = "PersonalStock", NomeTabella = "PS_Users", IsAsync = false });
            Add("Log", new FunzioneApp() { NomeFunzione = "Log", NomeFase = "Log", AppDb = "PersonalStock", NomeDb = "PersonalStock", NomeTabella = "PS_Logs", IsAsync = true });
            Add("Advertising", new FunzioneApp() { NomeFunzione = "Advertising", NomeFase = "AD", AppDb = "PersonalStock", NomeDb = "PersonalStock", NomeTabella = "PS_Advertising", IsAsync = true });
            Add("StoreLog", new FunzioneApp() { NomeFunzione = "StoreLog", NomeFase = "Log", AppDb = "PersonalStock", NomeDb = "PersonalStock", NomeTabella = "PS_StoreLog", IsAsync = true });
            Add("UpdateLog", new FunzioneApp() { NomeFunzione = "UpdateLog", NomeFase = "Log", AppDb = "PersonalStock", NomeDb = "PersonalStock", NomeTabella = "PS_UpdateLog", IsAsync = true });
            Add("Prezzi", new FunzioneApp() { NomeFunzione = "Prezzi", NomeFase = "Prezzi", AppDb = "PersonalStock", NomeDb = "PersonalStock", NomeTabella = "PS_Prezzi", IsAsync = true });
            Add("Spread", new FunzioneApp() { NomeFunzione = "Spread", NomeFase = "Spread", AppDb = "PersonalStock", NomeDb = "PersonalStock", NomeTabella = "PS_SpreadBtp", IsAsync = true });
            Add("Patrimonio", new FunzioneApp() { NomeFunzione = "Patrimonio", NomeFase = "Patrimonio", AppDb = "PersonalStock", NomeDb = "PersonalStock", NomeTabella = "PS_PortafoglioStorico", IsAsync = true });
            Add("Backup", new FunzioneApp() { NomeFunzione = "Backup", NomeFase = "BackupRestore", AppDb = "PersonalStock", NomeDb = "PersonalStock", NomeTabella = "PS_Backup", IsAsync = true });
            // BackupList reuses the Backup function and phase but points at its own table.
            Add("BackupList", new FunzioneApp() { NomeFunzione = "Backup", NomeFase = "BackupRestore", AppDb = "PersonalStock", NomeDb = "PersonalStock", NomeTabella = "PS_BackupList", IsAsync = true });
        }
    }

    public class DbApp
    {
        public string ApiUrl { get; set; }
        public string DbName { get; set; }
        public string ApiKey { get; set; }
        public string ApiSecret { get; set; }

    }

    /// <summary>
    /// Settings of one app function: the database and table it uses, whether it runs
    /// asynchronously, and how its data is cached and versioned.
    /// </summary>
    public class FunzioneApp
    {
        /// <summary>
        /// Defaults apply when no value is given. BatchCode stays null here, so seeded entries have
        /// none until Load updates them.
        /// </summary>
        public FunzioneApp()
        {
            DataVersion = "0";
            DurataCaching = "N/D";
            MinDataCaching = 0;
        }

        public string NomeFunzione { get; set; }
        public string NomeFase { get; set; }
        public string AppDb { get; set; }
        public string NomeDb { get; set; }
        public string NomeTabella { get; set; }
        public Boolean IsAsync { get; set; }
        public string DurataCaching { get; set; }
        public int MinDataCaching { get; set; }
        public string DataVersion { get; set; }
        public string BatchCode { get; set; }

    }

}
