using System;
using Microsoft.Maui.Controls;

namespace ValleBex;

public class CommentEventargs : EventArgs
{
    /// <summary>
    /// Comment
    /// </summary>
    public string Comment { get; set; }

    public CommentEventargs(string comment)
    {
        Comment = comment;
    }

}
public partial class CommentPage : ContentPage
{
    /// <summary>
    /// Event raised when the comment has been entered
    /// </summary>
    public event EventHandler<CommentEventargs>? CommentEntered;

    /// <summary>
    /// Raises the CommentEntered event
    /// </summary>
    protected virtual void OnCommentEntered(CommentEventargs e)
    {
        CommentEntered?.Invoke(this, e);
    }
    public CommentPage(string comment)
    {
        InitializeComponent();
        if (comment != null)
        {
            this.txtComment.Text = comment;
        }
    }
    protected override void OnDisappearing()
    {
        base.OnDisappearing();
        var cargs = new CommentEventargs(this.txtComment.Text);

        // Raise the event to transfer the comment back

        // to the caller class

        OnCommentEntered(cargs);
    }
    private async void btnGoBack_Clicked(object sender, EventArgs e)
    {
        var cargs = new CommentEventargs(this.txtComment.Text);

        // Raise the event to transfer the comment back

        // to the caller class

        OnCommentEntered(cargs);

        await Navigation.PopAsync();
    }
}
