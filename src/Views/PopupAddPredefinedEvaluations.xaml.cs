/*
 * Code-behind for a popup whose text-change handlers keep input usable. One handler sets the
 * shared edit view model's button colour string to green when text is present and, if the organism
 * picker is visible, an organism other than the placeholder is chosen; otherwise it sets it to
 * grey. The other handler trims a trailing non-digit from an Entry. Both print any exception
 * instead of rethrowing it.
 */
using MiroLix.ViewModels;
using Mopups.Pages;
using System;
using System.Collections.Generic;
using System.Linq;

namespace MiroLix.Views;

public partial class PopupAddPredefinedEvaluations : PopupPage
{
    #region Constructors
    public PopupAddPredefinedEvaluations()
	{
		InitializeComponent();
	}
    #endregion Constructors

    #region Change
    private void BindingContext_Changed(object sender, TextChangedEventArgs e)
    {
        try
        {
            var mainViewModel = MainViewModel.GetInstance();
            // Null or empty text always falls to the grey branch below.
            if (e.NewTextValue!= null && e.NewTextValue.Length > 0)
            {
                if (!mainViewModel.EditAssessment.VisibleAddOrganism)
                {
                    mainViewModel.EditAssessment.EnabledBut = "#65AC1E";
                }
                else
                {
                    // The picker counts as unset while its name still equals this placeholder
                    // text.
                    if (mainViewModel.EditAssessment.NameOrganismo != "Select Organism:")
                    {
                        mainViewModel.EditAssessment.EnabledBut = "#65AC1E";
                    }
                    else
                    {
                        mainViewModel.EditAssessment.EnabledBut = "#6E6E6E";
                    }
                }              

            }
            else
            {
                mainViewModel.EditAssessment.EnabledBut = "#6E6E6E";
            }
           
        }
        catch (Exception ex)
        {
            Console.WriteLine(ex.ToString());
            Console.Write(ex.StackTrace);
        }
    }
    private void Handle_TextChanged(object sender, TextChangedEventArgs e)
    {
        try
        {
            // The cast throws for any sender that is not an Entry; the catch below absorbs that.
            var entradaTexto = (Entry)sender;



            if (entradaTexto.Text != null && entradaTexto.Text.Length > 0)
            {
                // Only the last character is checked, so "1a2" is kept.
                if (entradaTexto.Text.Last() != '0' && entradaTexto.Text.Last() != '1' && entradaTexto.Text.Last() != '2' &&
                    entradaTexto.Text.Last() != '3' && entradaTexto.Text.Last() != '4' && entradaTexto.Text.Last() != '5' &&
                    entradaTexto.Text.Last() != '6' && entradaTexto.Text.Last() != '7' && entradaTexto.Text.Last() != '8' &&
                    entradaTexto.Text.Last() != '9')
                {
                    var stringToRemove = entradaTexto.Text;
                    stringToRemove = stringToRemove.Remove(stringToRemove.Length - 1);

                    // Assigning Text raises TextChanged again, so "12ab" becomes "12a" and then
                    // "12".
                    entradaTexto.Text = stringToRemove;

                }
            }
        }
        catch (Exception ex)
        {
            Console.WriteLine(ex.ToString());
            Console.Write(ex.StackTrace);
        }
    }
    #endregion Change
}
