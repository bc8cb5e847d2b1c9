// Stand-in for the Eto.Forms platform that Rhino supplies (no Eto platform package is served):
// a headless platform whose controls keep their values in memory, so the plug-in's panel and
// dialogs can be created, filled in, pressed and printed as text.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Threading;
using Eto;
using Eto.Forms;

namespace Rhino.StandIn
{
    public sealed class HeadlessPlatform : Platform
    {
        /// <summary>Held while a timer tick or a rendering runs, so the two never overlap.</summary>
        internal static readonly object UiLock = new object();

        public HeadlessPlatform()
        {
            foreach (Type type in typeof(Widget).Assembly.GetExportedTypes()
                         .Where(t => t.IsInterface && t.Name == "IHandler"))
            {
                Add(type, () => HeadlessHandler.Create(type));
            }
        }

        public override string ID => "Headless";

        /// <summary>Called with each modal dialog; it may fill the fields and press the buttons.</summary>
        public static Action<Dialog> DialogShown { get; set; }

        /// <summary>Answers a message box (text, caption); null takes the default button.</summary>
        public static Func<string, string, DialogResult?> MessageBoxShown { get; set; }

        /// <summary>Every visible control's text or value, in layout order, one layout row a line.</summary>
        public static string Render(Control control)
        {
            lock (UiLock)
            {
                return string.Join(Environment.NewLine, Lines(control));
            }
        }

        private static IEnumerable<string> Lines(Control control)
        {
            if (control == null || !control.Visible)
            {
                return Array.Empty<string>();
            }

            switch (control)
            {
                case DynamicLayout dynamic:
                    if (!dynamic.IsCreated)
                    {
                        dynamic.Create();
                    }

                    return Lines(dynamic.Content);
                case TableLayout table:
                    return table.Rows.SelectMany(row =>
                    {
                        var cells = row.Cells.Select(cell => Lines(cell?.Control).ToList()).Where(l => l.Count > 0).ToList();
                        return cells.All(l => l.Count == 1) ? new[] { string.Join("  ", cells.Select(l => l[0])) } : cells.SelectMany(l => l);
                    }).Where(line => line.Length > 0);
                case Expander expander:
                    return Lines(expander.Header).Concat(Lines(expander.Content));
                case Dialog dialog:
                    return new[] { dialog.Title }.Concat(Lines(dialog.Content))
                        .Append(string.Join("  ", dialog.PositiveButtons.Concat(dialog.NegativeButtons).Select(b => b.Text)));
                case Panel panel:
                    return Lines(panel.Content);
                case CheckBox checkBox:
                    return new[] { (checkBox.Checked == true ? "[x] " : "[ ] ") + checkBox.Text };
                case TextControl text:
                    return new[] { text.Text ?? string.Empty };
                case NumericStepper stepper:
                    return new[] { stepper.Value.ToString("0." + new string('0', stepper.DecimalPlaces) + new string('#', Math.Max(0, stepper.MaximumDecimalPlaces - stepper.DecimalPlaces)), CultureInfo.CurrentCulture) };
                case Slider slider:
                    return new[] { slider.Value.ToString(CultureInfo.CurrentCulture) };
                case DropDown dropDown:
                    return new[] { (dropDown.SelectedValue as IListItem)?.Text ?? string.Empty };
                default:
                    return Array.Empty<string>();
            }
        }
    }

    /// <summary>
    /// One handler for every Eto handler interface: it stores each value set on it and returns it
    /// when read, and tells the widget of a change through its On&lt;Name&gt;Changed callback.
    /// </summary>
    public class HeadlessHandler : DispatchProxy
    {
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>();
        private Timer _timer;

        internal static object Create(Type handlerType) => DispatchProxy.Create(handlerType, typeof(HeadlessHandler));

        private Widget Widget => _values.TryGetValue(nameof(Widget), out object widget) ? (Widget)widget : null;

        protected override object Invoke(MethodInfo method, object[] args)
        {
            string name = method.Name;
            if (name.StartsWith("set_") && args.Length == 1)
            {
                string property = name.Substring(4);
                Set(property, property == "Value" && Widget is NumericStepper ? Math.Round((double)args[0], StepperPlaces) : args[0]);
                if (property.EndsWith("DecimalPlaces") && _values.TryGetValue("Value", out object value))
                {
                    Set("Value", Math.Round((double)value, StepperPlaces));
                }

                return null;
            }

            if (name.StartsWith("get_") && args.Length == 0)
            {
                string property = name.Substring(4);
                if (_values.TryGetValue(property, out object value))
                {
                    return value;
                }

                return property switch
                {
                    "Visible" or "Enabled" => true,
                    "SelectedIndex" => -1,
                    _ => Default(method.ReturnType),
                };
            }

            switch (name)
            {
                case "ShowModal":
                    // ShowModal returns as soon as the DialogShown hook returns, rather than
                    // blocking until the dialog closes as on a real Eto platform. With no hook
                    // set, the dialog is never shown and its fields keep the values they had.
                    HeadlessPlatform.DialogShown?.Invoke((Dialog)Widget);
                    return null;
                case "ShowDialog":
                    return ShowMessageBox();
                case "Start":
                    _timer?.Dispose();
                    TimeSpan interval = TimeSpan.FromSeconds((double)_values["Interval"]);
                    // The timer ticks on a thread-pool thread, kept apart from rendering only by
                    // UiLock, whereas Eto's UITimer raises Elapsed on the UI thread.
                    _timer = new Timer(_ => Tick(), null, interval, interval);
                    return null;
                case "Stop":
                    _timer?.Dispose();
                    _timer = null;
                    return null;
                case "Invoke":
                case "AsyncInvoke":
                    ((Action)args[0])();
                    return null;
                default:
                    // Any other handler call does nothing and returns its return type's default,
                    // so drawing, focusing, sizing and the like have no effect here.
                    return Default(method.ReturnType);
            }
        }

        /// <summary>A stepper's value is rounded to the larger of its DecimalPlaces and MaximumDecimalPlaces, as on Eto's platforms.</summary>
        private int StepperPlaces => Math.Max((int)_values.GetValueOrDefault("DecimalPlaces", 0), (int)_values.GetValueOrDefault("MaximumDecimalPlaces", 0));

        private void Set(string property, object value)
        {
            bool changed = !_values.TryGetValue(property, out object old) || !Equals(old, value);
            _values[property] = value;
            if (changed)
            {
                Callback("On" + property + "Changed");
            }
        }

        private static object Default(Type type) => type.IsValueType && type != typeof(void) ? Activator.CreateInstance(type) : null;

        private void Tick()
        {
            lock (HeadlessPlatform.UiLock)
            {
                if (_timer != null)
                {
                    Callback("OnElapsed");
                }
            }
        }

        private void Callback(string methodName)
        {
            MethodInfo callback = Widget?.GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public, new[] { typeof(EventArgs) });
            callback?.Invoke(Widget, new object[] { EventArgs.Empty });
        }

        /// <summary>Writes the message to the console; the answer comes from the hook, else it is the default button's.</summary>
        private DialogResult ShowMessageBox()
        {
            string caption = (string)_values.GetValueOrDefault("Caption");
            string text = (string)_values.GetValueOrDefault("Text");
            // No user is waited for: the box is printed and answered at once, where a real Eto
            // message box blocks until a button is clicked.
            Console.WriteLine($"[{caption}] {text}");
            var buttons = (MessageBoxButtons)_values.GetValueOrDefault("Buttons", MessageBoxButtons.OK);
            var defaultButton = (MessageBoxDefaultButton)_values.GetValueOrDefault("DefaultButton", MessageBoxDefaultButton.Default);
            DialogResult pressed = defaultButton != MessageBoxDefaultButton.Default
                ? Enum.Parse<DialogResult>(defaultButton.ToString(), true)
                : buttons is MessageBoxButtons.YesNo or MessageBoxButtons.YesNoCancel ? DialogResult.Yes : DialogResult.Ok;
            return HeadlessPlatform.MessageBoxShown?.Invoke(text, caption) ?? pressed;
        }
    }
}
