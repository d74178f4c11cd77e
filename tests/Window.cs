using System;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace LDSymbolic.Tests
{
    /// <summary>
    /// The window as Program builds it, shown so that Form1_Load runs. Boxes and buttons are
    /// found by name; Call reaches a method of Form1 by name and argument count.
    /// </summary>
    sealed class Window : IDisposable
    {
        public readonly Form1 Form;

        public Window(params string[] args)
        {
            Form = new Form1(args);
            // Showing the form runs Form1_Load.
            Form.Show();
        }

        public ToolStripItem Item(string name)
        {
            // Every ToolStrip is searched, and First throws when no strip holds the name.
            return Form.Controls.OfType<ToolStrip>().Select(s => s.Items[name]).First(i => i != null);
        }

        public string Box(string name)
        {
            return Form.Controls.Find(name, true)[0].Text;
        }

        public void Set(string name, string text)
        {
            var found = Form.Controls.Find(name, true);
            // The name falls back to a tool strip item when no control has it.
            if (found.Length > 0) { found[0].Text = text; } else { Item(name).Text = text; }
        }

        public string Click(string button)
        {
            Item(button).PerformClick();
            // Results are read from textBox2.
            return Box("textBox2");
        }

        public object Call(string method, params object[] args)
        {
            // Matching is by name and argument count only, so the first overload with that count
            // wins.
            var m = typeof(Form1).GetMethods(BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static)
                .First(o => o.Name == method && o.GetParameters().Length == args.Length);
            // Unwrapping lets the assertions see the method's own exception.
            try { return m.Invoke(m.IsStatic ? null : Form, args); }
            catch (TargetInvocationException e) { throw e.InnerException; }
        }

        public void Dispose()
        {
            Form.Dispose();
        }
    }
}
