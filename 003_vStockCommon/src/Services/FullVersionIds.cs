/*
 * Rebuilds the global FullVersionId table from a JSON array and replaces any earlier table. Each
 * element becomes one FullVersionId, registered under its username and again under its id when
 * those fields exist, so either key finds the same record. An element with neither field is
 * dropped.
 */
using System.Collections.Generic;
using System.Net.NetworkInformation;

using Xamarin.Forms;


using Plugin.Settings;
using Plugin.Settings.Abstractions;
using Newtonsoft.Json.Linq;

using Newtonsoft.Json;
using PCLStorage;

using vStock.Common.Entities;
using vStock.Common.Services;


namespace vStock.Common.Services
{
    public static class FullVersionIds
    {

        public static void Load(JToken data)
        {

            Global.FullVersionIds = new Dictionary<string, FullVersionId>();

            foreach (JToken todo in data)
            {
                var element = JObject.Parse(todo.ToString());
                var appId = new FullVersionId();

                if (element["appname"] != null)
                {
                    appId.AppName = element["appname"].ToString();
                }

                if (element["appname"] != null)
                {
                    appId.AppName = element["appname"].ToString();
                }

                if (element["username"] != null)
                {
                    appId.UserName = element["username"].ToString();
                    // Dictionary.Add throws on a repeated key, so a username or id seen twice, or
                    // a username equal to another element's id, aborts the load partway and leaves
                    // a partly filled table.
                    Global.FullVersionIds.Add(appId.UserName, appId);
                }

                if (element["id"] != null)
                {
                    appId.Id = element["id"].ToString();
                    Global.FullVersionIds.Add(appId.Id, appId);
                }
            }

        }



    }





}
