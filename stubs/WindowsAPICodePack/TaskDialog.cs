// Stand-in for the Windows API Code Pack's task dialog (Microsoft.WindowsAPICodePack.Dialogs):
// a small WinForms dialog with an instruction, a text and one button per TaskDialogButton.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace Microsoft.WindowsAPICodePack.Dialogs
{
    public enum TaskDialogStandardIcon { None, Warning, Error, Information, Shield }

    public enum TaskDialogResult { None, Close, CustomButtonClicked }

    public class TaskDialogButton
    {
        public TaskDialogButton(string name, string text) { Name = name; Text = text; }
        public string Name { get; set; }
        public string Text { get; set; }
        public bool Default { get; set; }
        public event EventHandler Click;
        internal void RaiseClick() { Click?.Invoke(this, EventArgs.Empty); }
    }

    public class TaskDialog : IDisposable
    {
        private Form _form;
        private bool _clicked;

        public string Caption { get; set; }
        public string Text { get; set; }
        public string InstructionText { get; set; }
        public TaskDialogStandardIcon Icon { get; set; }
        public bool Cancelable { get; set; }
        public IntPtr OwnerWindowHandle { get; set; }
        public List<TaskDialogButton> Controls { get; } = new List<TaskDialogButton>();

        /// <summary>Shows the dialog modally; a button's Click handler closes it with Close().</summary>
        public TaskDialogResult Show()
        {
            _clicked = false;
            using (_form = new Form { Text = Caption ?? "", FormBorderStyle = FormBorderStyle.FixedDialog, ControlBox = Cancelable,
                MinimizeBox = false, MaximizeBox = false, ShowInTaskbar = false, StartPosition = FormStartPosition.CenterScreen,
                AutoSize = true, AutoSizeMode = AutoSizeMode.GrowAndShrink, Padding = new Padding(12) })
            {
                var layout = new FlowLayoutPanel { FlowDirection = FlowDirection.TopDown, AutoSize = true, Dock = DockStyle.Fill };
                var instruction = new Label { Text = InstructionText ?? "", AutoSize = true, MaximumSize = new Size(420, 0) };
                instruction.Font = new Font(instruction.Font.FontFamily, instruction.Font.Size + 3, FontStyle.Bold);
                // The icon shows as its name in brackets before the instruction, e.g. "[Warning]
                // Title", where the Code Pack draws the standard icon.
                if (Icon != TaskDialogStandardIcon.None) instruction.Text = "[" + Icon + "] " + instruction.Text;
                layout.Controls.Add(instruction);
                layout.Controls.Add(new Label { Text = Text ?? "", AutoSize = true, MaximumSize = new Size(420, 0), Margin = new Padding(3, 8, 3, 12) });
                var buttons = new FlowLayoutPanel { FlowDirection = FlowDirection.LeftToRight, AutoSize = true };
                foreach (TaskDialogButton taskButton in Controls)
                {
                    TaskDialogButton current = taskButton;
                    var button = new Button { Name = current.Name, Text = current.Text, AutoSize = true };
                    button.Click += (s, e) => { _clicked = true; current.RaiseClick(); };
                    buttons.Controls.Add(button);
                    if (current.Default) _form.AcceptButton = button;
                }
                layout.Controls.Add(buttons);
                _form.Controls.Add(layout);
                // Control.FromHandle finds only WinForms windows, so the handle of any other
                // window leaves the dialog without an owner.
                Control owner = OwnerWindowHandle != IntPtr.Zero ? Control.FromHandle(OwnerWindowHandle) : null;
                if (owner != null) _form.ShowDialog(owner); else _form.ShowDialog();
            }
            _form = null;
            return _clicked ? TaskDialogResult.CustomButtonClicked : TaskDialogResult.Close;
        }

        /// <summary>Closes the dialog if it is showing (from any thread).</summary>
        public void Close()
        {
            Form form = _form;
            // A dialog that is not showing is left alone here, where the Code Pack's Close throws
            // InvalidOperationException.
            if (form == null || form.IsDisposed) return;
            if (form.InvokeRequired) form.BeginInvoke(new Action(form.Close)); else form.Close();
        }

        public void Dispose() { Close(); }
    }
}
