/*
 * Gives field-level feedback on a password reset form: it colours the two field labels, shows a
 * live strength message for the new password, and chains the return key from the new-password
 * field to the confirmation field and then to btn's command. Handlers are attached after
 * InitializeComponent because the named controls exist only once it has run. Typing non-blank text
 * in either field clears the shared msgs label. On losing focus, a blank field's label turns red;
 * otherwise it takes the primaryTextColor resource.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace EldeVia.Views.LoginPage
{
  [XamlCompilation(XamlCompilationOptions.Compile)]
  public partial class ResetPasswordPage : ContentPage
  {
    public ResetPasswordPage()
    {
      InitializeComponent();

      ConfPassEntry.Unfocused += ConfPassEntry_Unfocused;
      ConfPassEntry.Focused += ConfPassEntry_Focused;
      ConfPassEntry.TextChanged += ConfPassEntry_TextChanged;
      ConfPassEntry.Completed += ConfPassEntry_Completed;

      NewPassEntry.Unfocused += NewPassEntry_Unfocused;
      NewPassEntry.Focused += NewPassEntry_Focused;
      NewPassEntry.Completed += NewPassEntry_Completed;

      NewPassEntry.TextChanged += (s, e) =>
      {
        ValidatePass();
        if (!string.IsNullOrWhiteSpace(NewPassEntry.Text))
          msgs.Text = string.Empty;
      };
    }

    private void NewPassEntry_Completed(object sender, System.EventArgs e)
    {
      ConfPassEntry.Focus();
    }

    private void ConfPassEntry_Completed(object sender, System.EventArgs e)
    {
      // Runs the button's bound command directly, so pressing return in the confirmation field
      // submits the form just as tapping btn would.
      btn.Command.Execute(null);
    }

    private void ConfPassEntry_TextChanged(object sender, TextChangedEventArgs e)
    {
      if (!string.IsNullOrWhiteSpace(ConfPassEntry.Text))
        msgs.Text = string.Empty;
    }

    private void NewPassEntry_Focused(object sender, FocusEventArgs e)
    {
      NewPassLbl.TextColor = (Color)Application.Current.Resources["primaryTextColor"];
    }

    private void ConfPassEntry_Focused(object sender, FocusEventArgs e)
    {
      ConfPassLbl.TextColor = (Color)Application.Current.Resources["primaryTextColor"];
      // Resets the new-password label only when that field has text, so a label marked red for a
      // blank new password stays red.
      if (!string.IsNullOrWhiteSpace(NewPassEntry.Text))
        NewPassLbl.TextColor = (Color)Application.Current.Resources["primaryTextColor"];
    }

    private void ConfPassEntry_Unfocused(object sender, FocusEventArgs e)
    {
      ConfPassLbl.TextColor = string.IsNullOrWhiteSpace(ConfPassEntry.Text) ? Color.Red :
        (Color)Application.Current.Resources["primaryTextColor"];
    }

    private void NewPassEntry_Unfocused(object sender, FocusEventArgs e)
    {
      NewPassLbl.TextColor = string.IsNullOrWhiteSpace(NewPassEntry.Text) ? Color.Red :
        (Color)Application.Current.Resources["primaryTextColor"];
    }

    private void ValidatePass()
    {
      if (string.IsNullOrWhiteSpace(NewPassEntry.Text))
      {
        PassValidationLbl.IsVisible = false;
        PassValidationLbl.Text = string.Empty;
      }
      else
      {
        // A blank result means the password passed the checks; any other text is shown after the
        // prefix as the complexity message.
        var validate = PasswordValidator.CheckStrength(NewPassEntry.Text);

        if (string.IsNullOrWhiteSpace(validate))
        {
          PassValidationLbl.IsVisible = true;
          PassValidationLbl.Text = "Password Strong!";
          PassValidationLbl.TextColor = Color.Green;
        }
        else
        {
          PassValidationLbl.IsVisible = true;
          PassValidationLbl.Text = $"Password Complexity: {validate}";
          PassValidationLbl.TextColor = Color.Orange;
        }
      }
    }

    protected override void OnDisappearing()
    {
      base.OnDisappearing();
      NewPassEntry.Unfocus();
      ConfPassEntry.Unfocus();
    }
  }
}
