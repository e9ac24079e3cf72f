/*
 * Draws one step of the wizard's step list: a 24-pixel picture beside a title label, inside a 200
 * by 34 control. SetCurrent switches the title between bold in the border colour and regular in
 * the text colour, and the constructor calls it with false so every step starts unmarked.
 */
using System.Drawing;
using System.Windows.Forms;

namespace DataCollectorGuiV2.Wizard
{
    /// <summary>
    /// One step in the main form's step list: the screen's picture and title; the current step
    /// shows in bold and the theme colour.
    /// </summary>
    public class StepControl : UserControl
    {
        private PictureBox imageBox = new PictureBox();
        private Label titleLabel = new Label();

        public StepControl(string title)
        {
            Size = new Size(200, 34);
            imageBox.Bounds = new Rectangle(4, 5, 24, 24);
            imageBox.SizeMode = PictureBoxSizeMode.Zoom;
            titleLabel.Bounds = new Rectangle(32, 0, 168, 34);
            titleLabel.TextAlign = ContentAlignment.MiddleLeft;
            titleLabel.Font = new Font("Calibri", 11F);
            titleLabel.Text = title;
            Controls.Add(imageBox);
            Controls.Add(titleLabel);
            SetCurrent(false);
        }

        public string Title
        {
            get => titleLabel.Text;
            set => titleLabel.Text = value;
        }

        public void SetImage(Bitmap image)
        {
            imageBox.Image = image;
        }

        public void SetCurrent(bool current)
        {
            // A new Font is built from the label's current one, so only the style changes and the
            // family and size set in the constructor are kept.
            titleLabel.Font = new Font(titleLabel.Font, current ? FontStyle.Bold : FontStyle.Regular);
            titleLabel.ForeColor = current ? DataCollectorGuiV2.Controls.Helpers.borderColor : DataCollectorGuiV2.Controls.Helpers.textColor;
        }
    }
}
