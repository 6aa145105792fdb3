/*
 * A question prompt: the constructor sets the label and pre-fills the answer box, OK sets
 * DialogResult to true, and Answer returns whatever text the box holds at that moment.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace ZenreRel.App
{
    /// <summary>
    /// Interaction logic for InputDialog.xaml
    /// </summary>
    public partial class InputDialog : Window
    {
        public InputDialog(string question, string defaultAnswer = "")
        {
            InitializeComponent();
            QuestionLabel.Content = question;
            AnswerTextBox.Text = defaultAnswer;
        }

        public string Answer { get { return AnswerTextBox.Text; } }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

        private void Window_ContentRendered(object sender, EventArgs e)
        {
            // Selecting all before focusing means the user's first keystroke replaces the
            // pre-filled answer.
            AnswerTextBox.SelectAll();
            AnswerTextBox.Focus();
        }
    }
}
