/*
 * Shows the SubItems of one ProgramList passed in by the caller, with no loading step and no
 * refresh. Tapping an item that is not a program list pushes another ProgramSubLists for it, so
 * pages nest down the tree. Tapping a program list, or using the cell's own button through
 * AddListClicked, opens an action sheet. Its choice either adds the item to the current playlist
 * or replaces that playlist through App.BellaNor.Lists, then shows a toast.
 */
using System;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace QuanoRia
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProgramSubLists : ContentPage
    {
        private ProgramList _program;
        public ProgramSubLists(ProgramList program)
        {
            InitializeComponent();
            _program = program;
            Title = program.Name;

            // A factory template is used so each cell is built with the AddListClicked callback.
            lvLists.ItemTemplate = new DataTemplate(() =>
            {
                return new ProgramSubCell(AddListClicked);
            });

            lvLists.ItemTapped += LvLists_ItemTapped;

            LoadData();
        }


        private async void LvLists_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            if (e.Item == null) return;

            var playlist = e.Item as ProgramList;

            if(!playlist.IsProgramList)
            {
                await Navigation.PushAsync(new ProgramSubLists(playlist));
            }
            else
            {
                await ShowPlaylistOptions(playlist);
            }

            lvLists.SelectedItem = null;
        }

        async Task AddListClicked(ProgramSubCell sender, EventArgs e)
        {
            if(sender == null) return;

            var program = sender.BindingContext as ProgramList;
            await ShowPlaylistOptions(program);
        }

        private void LoadData()
        {
            // An empty SubItems hides the list and shows the no-results label; the list is never
            // refilled afterwards.
            if(_program.SubItems.Count == 0)
            {
                lbNoResults.IsVisible = true;
                lvLists.IsVisible = false;
            }
            else
            {
                lvLists.ItemsSource = _program.SubItems;
            }
        }

        async Task ShowPlaylistOptions(ProgramList program)
        {
            var options = new string[] { QuanoRia.Resources.AppResources.AddToPlaylist, QuanoRia.Resources.AppResources.ReplaceCurrentPlaylist };
            string result = await DisplayActionSheet(program.Name, QuanoRia.Resources.AppResources.Cancel, null, options);

            // A null result ends here; the Cancel text matches neither option below, so it also
            // does nothing.
            if(result == null) return;

            // The options and this comparison use the same localized strings, so matching works in
            // any language.
            if (result.Equals(QuanoRia.Resources.AppResources.AddToPlaylist))
            {
                // LoadName is what is passed to the list, while the toast shows Name.
                App.BellaNor.Lists.AddToPlaylist(program.LoadName);
                UserDialogs.Instance.Toast(String.Format(QuanoRia.Resources.AppResources.AddedToPlaylist, program.Name));

            }else if(result.Equals(QuanoRia.Resources.AppResources.ReplaceCurrentPlaylist))
            {
                App.BellaNor.Lists.ReplacePlaylist(program.LoadName);
                UserDialogs.Instance.Toast(String.Format(QuanoRia.Resources.AppResources.ReplacedPlaylist, program.Name));
            }
        }

    }
}
