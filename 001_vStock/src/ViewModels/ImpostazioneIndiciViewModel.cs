/*
 * A settings-page view model where the user edits the shared market list held by App.MainModel. It
 * keeps a deep-copied snapshot of that list. Cancel and reset write a copy of the snapshot back to
 * the shared model. Confirm keeps the edits, closes the page and then refreshes the index data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using vStock.Common;
using vStock.Common.Entities;
using vStock.Views;

namespace vStock.ViewModels
{
    public class ImpostazioneIndiciViewModel : BaseViewModel
    {
        IList<StockEnt> mercatiAllList;

        public ImpostazioneIndiciViewModel() 
        {
            ConfermaCommand = new AsyncCommand(Conferma, CanConfermaCommand);
            AnnullaCommand = new AsyncCommand(Annulla, CanAnnullaCommand);
            ResetCommand = new AsyncCommand(Reset, CanResetCommand);
            // Snapshot is taken at construction and again by Inizializza when the page opens, and
            // later restored from; both Annulla and Reset assign a fresh copy, so the snapshot
            // itself is never handed to the shared model.
            mercatiAllList = Global.CopyObject<List<StockEnt>>(App.MainModel.MercatiAllList.ToList());
        }

        public override async Task Inizializza()
        {
            mercatiAllList = Global.CopyObject(App.MainModel.MercatiAllList.ToList());
        }

        public override Xamarin.Forms.ContentPage View { get; set; }

        /// <summary>
        /// ToList builds a new list on every get but holds the same StockEnt objects, so edits to
        /// an item reach the shared model at once, while adding or removing entries in the returned
        /// list does not.
        /// </summary>
        public IList<StockEnt> MercatiAllList
        {
            get
            {
                return App.MainModel.MercatiAllList.ToList();
            }
        }

        public AsyncCommand ConfermaCommand { get; private set; }
        bool CanConfermaCommand() { return true; }
        async Task Conferma()
        {
            // The page is popped first; the index refresh only starts once navigation has
            // finished.
            await View.Navigation.PopAsync();
            await App.IndiciModel.AggiornaDati_run();
        }

        public AsyncCommand AnnullaCommand { get; private set; }
        bool CanAnnullaCommand() { return true; }
        async Task Annulla()
        {
            App.MainModel.MercatiAllList = Global.CopyObject(mercatiAllList);
            await View.Navigation.PopAsync();
        }

        public AsyncCommand ResetCommand { get; private set; }
        bool CanResetCommand() { return true; }
        /// <summary>
        /// Unlike Annulla, this stays on the page; the change notification makes bindings re-read
        /// the restored list.
        /// </summary>
        async Task Reset()
        {
            App.MainModel.MercatiAllList = Global.CopyObject(mercatiAllList);
            NotifyPropertyChanged(nameof(MercatiAllList));
        }
    }
}
