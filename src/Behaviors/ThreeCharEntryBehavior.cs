/*
 * Reformats an attached Editor's text on every change. The text is stripped to ASCII letters and
 * digits and regrouped into blocks of three separated by single spaces. The caret is then pushed
 * past an inserted space and kept within the new length. Subscribing on attach and unsubscribing
 * on detach ties the handler's lifetime to the editor.
 */
using System;
using System.Text.RegularExpressions;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Compatibility;

namespace MiroLix.Behaviors
{
	public class ThreeCharEntryBehavior : Behavior<Editor>
{
    protected override void OnAttachedTo(Editor bindable)
    {
        bindable.TextChanged += OnTextChanged;
        base.OnAttachedTo(bindable);
    }

    protected override void OnDetachingFrom(Editor bindable)
    {
        bindable.TextChanged -= OnTextChanged;
        base.OnDetachingFrom(bindable);
    }

    private void OnTextChanged(object sender, TextChangedEventArgs e)
    {
        if (sender is not Editor editor)
        {
            return;
        }

        // Read before Text is written back, so it still reflects the user's edit.
        int cursorPosition = editor.CursorPosition;
        
        // Example: "ab-cd12" becomes "abcd12", then "abc d12". A trailing group gets no space
        // because the lookahead needs a following character.
        var cleanedText = Regex.Replace(Regex.Replace(e.NewTextValue ?? string.Empty, @"[^a-zA-Z0-9]", ""), "(.{3})(?=.)", "$1 ");
        editor.Text = cleanedText;

        // Adjust the cursor position based on space addition
        if (cursorPosition > 0 && cursorPosition < cleanedText.Length && cleanedText[cursorPosition - 1] == ' ')
        {
            // Example: with the caret at 4 in "abc d12", cleanedText[3] is the space, so the caret
            // moves to 5.
            cursorPosition++;
        }

        // Ensure cursor is placed at the end if text is longer than expected
        editor.CursorPosition = cursorPosition < cleanedText.Length ? cursorPosition : cleanedText.Length;
    }
}
}
