/*
 * A popup page whose text-change handler keeps an entry numeric by dropping a typed character that
 * is not an ASCII digit.
 */
using Microsoft.Maui.Controls;
using Mopups.Pages;
using System;
using System.Linq;

namespace MiroLix.Views;

public partial class PopupAddOrganismPage : PopupPage
{
    public PopupAddOrganismPage()
    {
        InitializeComponent();
       
    }


   

    private void Handle_TextChanged(object sender, TextChangedEventArgs e)
    {
        try
        {
            Entry entry = (Entry)sender;
            if (entry.Text != null && entry.Text.Length > 0)
            {
                // Only the final character is checked, e.g. "12a" becomes "12"; assigning Text
                // raises TextChanged again on the shortened value.
                if (entry.Text.Last() != '0' && entry.Text.Last() != '1' && entry.Text.Last() != '2' && entry.Text.Last() != '3' && entry.Text.Last() != '4'
                    && entry.Text.Last() != '5' && entry.Text.Last() != '6' && entry.Text.Last() != '7' && entry.Text.Last() != '8' && entry.Text.Last() != '9')
                {
                    string text = entry.Text;
                    text = text.Remove(text.Length - 1);
                    entry.Text = text;
                }
            }
        }
        catch (Exception ex)
        {
            // Errors, such as a sender that is not an Entry, are written to the console and not
            // rethrown.
            Console.WriteLine(ex);
            Console.Write(ex.StackTrace);
        }
    }

}
