/*
 * Edits a free-text note in a modal window. The caller passes the current note and, when
 * DialogResult is true, reads the edited text from Note. On cancel, Note keeps its initial value.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace EvlaNia.Views.ServiceViews
{
    /// <summary>
    /// Interaction logic for EditNoteView.xaml
    /// </summary>
    public partial class EditNoteView : Window
    {
        public string Note { get; set; }
        public EditNoteView(string currentNote = "")
        {
            InitializeComponent();
            Note = currentNote;
            txtNote.Text = currentNote;
        }

        private void Save(object sender, RoutedEventArgs e)
        {
            Note = txtNote.Text;
            this.DialogResult = true;
            this.Close();
        }

        private void Cancel(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }

        private void Note_KeyDown(object sender, KeyEventArgs e)
        {
            // Enter saves and closes exactly as the Save button does; marking it handled stops the
            // key from reaching the text box or other handlers.
            if (e.Key == Key.Return)
            {
                e.Handled = true;
                Note = txtNote.Text;
                this.DialogResult = true;
                this.Close();
            }
        }
    }
}
