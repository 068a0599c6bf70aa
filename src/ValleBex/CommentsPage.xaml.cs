/*
 * Shows one route stop's comments and lets the user post another. Each appearance fetches the list
 * through RouteHelper and binds it to the page's layout; a successful post clears the entry box
 * and refetches the list. Network and access failures end in alerts.
 */
using ValleBex.Helper;
using ValleBex.Model;
using System.Collections.ObjectModel;

namespace ValleBex;

public partial class CommentsPage : ContentPage
{
    private RouteStop CurrentRouteStop { get; set; }

    private ObservableCollection<CommentModel> Comments { get; set; }

    public CommentsPage(RouteStop routeStop)
    {
        InitializeComponent();

        BindingContext = this;

        CurrentRouteStop = routeStop;
        // The new-comment flag is cleared when the page is built, before any comment is fetched.
        CurrentRouteStop.NewDriverComment = false;
        
    }

    protected override async void OnAppearing()
    {
        base.OnAppearing();

        IsBusy = true;

        await BindComments();

        IsBusy = false;
    }

    async Task BindComments()
    {
        try
        {
            var comments = await RouteHelper.GetComments(CurrentRouteStop);

            Comments = new ObservableCollection<CommentModel>(comments);

            // this.comments is the XAML layout, not the Comments property; each call replaces the
            // collection.
            BindableLayout.SetItemsSource(this.comments, Comments);
        }
        catch (NoNetworkException)
        {
            await DisplayAlert("", "Ingen forbindelse til internettet", "OK");
        }
        catch (HttpRequestException)
        {
            await DisplayAlert("Ingen adgang", "Prøv at logge af og på igen", "OK");
        }

        IsBusy = false;
    }

    async void OnLogout(object sender, EventArgs e)
    {
        await Navigation.PopAsync();
    }

    private async void btnAddComment_Clicked(object sender, EventArgs e)
    {
        try
        {
            // On a false result the text stays in the box for another try.
            if (!await RouteHelper.WriteComment(CurrentRouteStop, this.txtNewComment.Text))
            {
                await DisplayAlert("Fejl", "Beskeden blev ikke sendt", "OK");
                return;
            }
            this.txtNewComment.Text = string.Empty;
            await BindComments();
        }
        catch (NoNetworkException)
        {
            await DisplayAlert("", "Ingen forbindelse til internettet", "OK");
        }
    }
}
