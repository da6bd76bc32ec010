/*
 * Code-behind for a page bound to the shared backup/restore view model held on App. It registers
 * itself as that model's View and passes delete taps on list rows to the model's delete command.
 */
using System;

using Xamarin.Forms;
using vStock.ViewModels;
using vStock.Common;
using vStock.Common.Entities;

namespace vStock.Views
{
    public partial class BackupRestorePage : ContentPage
    {
        private BackupRestoreViewModel model;

        public BackupRestorePage()
        {
            InitializeComponent();
            model = App.BackupRestoreViewModel;
            this.BindingContext = model;
            model.View = this;
            this.Appearing += View_Appearing;
        }

        void View_Appearing(object sender, EventArgs e)
        {
            Global.ControllaNavigationBack(this);
        }

        void eliminaBackup_click(object sender, EventArgs e)
        {
            // The sender must implement the custom content view interface and its Tag must hold a
            // backup list entry; any other type makes these casts throw InvalidCastException.
            var button = (UserControls.ICustomContentView)sender;
            var item = (Common.Entities.BackupListEnt)button.Tag;
            model.EliminaBackupCommand.TryExecute(item);
        }
    }
}
