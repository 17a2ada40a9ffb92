/*
 * Android renderer that paints a list cell's native view with the cell's selected or unselected
 * background colour as the cell's properties change. GetCellCore stores the native view it builds
 * and clears the selection flag, and OnCellPropertyChanged later recolours that stored view.
 */
using MiroLix.Controls;
using Android.Content;
using Android.Graphics;
using Microsoft.Maui.Controls.Compatibility.Platform.Android;
using Microsoft.Maui.Controls.Handlers.Compatibility;
using Android.Views;

namespace MiroLix.Platforms.Android;

public class CustomViewCellHandler : ViewCellRenderer
{
    global::Android.Views.View? pCellCore;
    bool pSelected;

    protected override global::Android.Views.View? GetCellCore(Microsoft.Maui.Controls.Cell item, global::Android.Views.View? convertView, ViewGroup? parent, Context? context)
    {
        pCellCore = base.GetCellCore(item, convertView, parent, context);
        pSelected = false;
        return pCellCore;
    }

    protected override void OnCellPropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs? e)
    {
        base.OnCellPropertyChanged(sender, e);

        // The sender is cast to CustomViewCell, so a cell of any other type throws here.
        if (e.PropertyName == "IsSelected")
        {
            // Each IsSelected notification flips the flag rather than reading the cell, so the
            // first one after GetCellCore paints the selected colour and the next paints the
            // unselected one.
            pSelected = !pSelected;
            if (pSelected)
            {
                pCellCore.SetBackgroundColor(((CustomViewCell)sender).SelectedBackgroundColor.ToAndroid());
            }
            else
            {
                pCellCore.SetBackgroundColor(((CustomViewCell)sender).UnSelectedBackgroundColor.ToAndroid());
            }
        }
        else
        {
            // Any other property change paints the unselected colour without touching the flag.
            this.pCellCore.SetBackgroundColor(((CustomViewCell)sender).UnSelectedBackgroundColor.ToAndroid());
        }
    }
}
