/*
 * Builds a resizable modal about box: five localized labels are stacked in a DynamicLayout, which
 * is wrapped in a borderless Scrollable, and a single OK button closes the dialog with a result of
 * true.
 */
using Eto.Drawing;
using Eto.Forms;
using Resin3Calculator.Services;

namespace Resin3Calculator.UI
{
    /// <summary>
    /// Simple modal dialog with credits and usage notes.
    /// </summary>
    public class AboutDialog : Dialog<bool>
    {
        /// <summary>
        /// Fixed width that the word-wrapped labels wrap within; 360 plus 16 pixels of padding on
        /// each side is 392, which fits inside the 400-pixel client width.
        /// </summary>
        private const int TextWidth = 360;

        public AboutDialog()
        {
            Title = Loc.Get("dialog.about.title");
            Resizable = true;
            Padding = new Padding(16);

            var title = new Label
            {
                Text = Loc.Get("app.credit"),
                Font = SystemFonts.Bold(),
                Width = TextWidth
            };

            var disclaimer = new Label
            {
                Text = Loc.Get("about.disclaimer"),
                Wrap = WrapMode.Word,
                Width = TextWidth
            };

            var usage = new Label
            {
                Text = Loc.Get("about.usage"),
                Wrap = WrapMode.Word,
                Width = TextWidth
            };

            var privacy = new Label
            {
                Text = Loc.Get("about.privacy"),
                Wrap = WrapMode.Word,
                Width = TextWidth
            };

            var contact = new Label
            {
                Text = Loc.Get("about.contact"),
                Wrap = WrapMode.Word,
                Width = TextWidth
            };

            var okButton = new Button { Text = Loc.Get("button.ok") };
            // The same button is the default and the abort button, so Enter, Escape and a click
            // all close the dialog with true.
            okButton.Click += (s, e) => Close(true);
            DefaultButton = okButton;
            AbortButton = okButton;
            PositiveButtons.Add(okButton);

            var layout = new DynamicLayout
            {
                DefaultSpacing = new Size(8, 12)
            };
            layout.AddSeparateRow(title);
            layout.AddSeparateRow(disclaimer);
            layout.AddSeparateRow(usage);
            layout.AddSeparateRow(privacy);
            layout.AddSeparateRow(contact);

            // The Scrollable keeps all the text reachable when the user shrinks the window toward
            // its 200-pixel minimum height.
            Content = new Scrollable { Content = layout, Border = BorderType.None };

            ClientSize = new Size(400, 340);
            MinimumSize = new Size(400, 200);
        }
    }
}
