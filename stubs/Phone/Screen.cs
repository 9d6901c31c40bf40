// The phone's screen as text, and the user's fingers: each command acts on the page shown, as a
// user would, through the controls' own events.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using Syncfusion.SfImageEditor.XForms;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;

namespace Phone
{
    public class Screen
    {
        int shownUris;

        /// <summary>Waits until the app has nothing left to do for a moment (at most 30 s).</summary>
        public void Settle()
        {
            var watch = Stopwatch.StartNew();
            var quietSince = watch.ElapsedMilliseconds;
            while (watch.ElapsedMilliseconds < 30000)
            {
                Thread.Sleep(20);
                if (!PhonePlatform.Idle) quietSince = watch.ElapsedMilliseconds;
                else if (watch.ElapsedMilliseconds - quietSince >= 300) break;
            }
            PhonePlatform.Ui.Invoke(PhonePlatform.Layout);
        }

        public string Render()
        {
            string text = null;
            PhonePlatform.Ui.Invoke(() => text = RenderOnUi());
            return text;
        }

        string RenderOnUi()
        {
            var out_ = new StringBuilder();
            var page = PhonePlatform.TopPage;
            if (page == null) return "== (no page)";
            var names = Names(page);
            out_.AppendLine("== " + page.GetType().Name);
            foreach (var element in Visible(page))
            {
                var line = Describe(element, names);
                if (line != null) out_.AppendLine("  " + line);
            }
            lock (PhonePlatform.OpenedUris)
            {
                foreach (var uri in PhonePlatform.OpenedUris.Skip(shownUris)) out_.AppendLine("-- opened " + uri);
                shownUris = PhonePlatform.OpenedUris.Count;
            }
            lock (PhonePlatform.Dialogs)
            {
                foreach (var dialog in PhonePlatform.Dialogs)
                {
                    if (dialog is AlertArguments alert)
                        out_.AppendLine("-- alert \"" + alert.Title + "\": " + alert.Message + " " + Buttons(alert.Accept, alert.Cancel));
                    else if (dialog is ActionSheetArguments sheet)
                        out_.AppendLine("-- action sheet \"" + sheet.Title + "\": " + Buttons(sheet.Buttons.Concat(new[] { sheet.Destruction, sheet.Cancel }).ToArray()));
                }
            }
            return out_.ToString().TrimEnd();
        }

        static string Buttons(params string[] buttons) => string.Join(" ", buttons.Where(b => b != null).Select(b => "[" + b + "]"));

        string Describe(Element element, Dictionary<Element, string> names)
        {
            names.TryGetValue(element, out var name);
            var label = name == null ? "" : " " + name;
            switch (element)
            {
                case Label l:
                    var text = l.FormattedText != null ? string.Concat(l.FormattedText.Spans.Select(s => s.Text)) : l.Text;
                    return string.IsNullOrEmpty(text) && name == null ? null : "Label" + label + ": " + text;
                case Button b:
                    return "Button" + label + ": [" + b.Text + "]";
                case Entry e:
                    return "Entry" + label + ": \"" + e.Text + "\"" + (string.IsNullOrEmpty(e.Placeholder) ? "" : " (" + e.Placeholder + ")");
                case Picker p:
                    var items = p.ItemsSource != null ? p.ItemsSource.Cast<object>().Select(i => i.ToString()).ToList() : p.Items.ToList();
                    return "Picker" + label + ": " + string.Join(" | ", items.Select((item, i) => i + "=" + item)) +
                        "; chosen " + (p.SelectedIndex >= 0 && p.SelectedIndex < items.Count ? p.SelectedIndex + "=" + items[p.SelectedIndex] : "none") +
                        (string.IsNullOrEmpty(p.Title) ? "" : " (" + p.Title + ")");
                case ListView list:
                    var rows = new StringBuilder("ListView" + label + ":");
                    var cells = list.TemplatedItems.ToList();
                    if (cells.Count == 0) rows.Append(" (empty)");
                    for (var i = 0; i < cells.Count; i++)
                    {
                        var parts = cells[i] is ViewCell cell ? Enumerable.Prepend(Visible(cell.View), cell.View).Select(v => Describe(v, names)).Where(d => d != null) : new[] { cells[i].ToString() };
                        rows.Append("\n    row " + i + ": " + string.Join(" | ", parts));
                    }
                    return rows.ToString();
                case SfImageEditor editor:
                    return "ImageEditor" + label + ": " + Source(editor.Source) + " " + Buttons(editor.ToolbarSettings.ToolbarItems.Select(t => t.Text).ToArray());
                case Image i:
                    var tap = i.GestureRecognizers.OfType<TapGestureRecognizer>().Any() ? " (tap)" : "";
                    return "Image" + label + ": " + Source(i.Source) + tap;
                case Frame f when f.Content == null:
                    var center = OnScreen(f, new Point(f.Width / 2, f.Height / 2));
                    return "Marker " + f.ClassId + " (" + ColorName(f.BackgroundColor) + ") at " + (int)center.X + "," + (int)center.Y;
                case MR.Gestures.AbsoluteLayout _:
                    return "Map" + label + " (tap x y)";
                default:
                    return null;
            }
        }

        /// <summary>Where a point of an element lies in the map view (or page) that holds it, after
        /// each element's place, scale about its anchor and translation.</summary>
        static Point OnScreen(VisualElement element, Point point)
        {
            while (element != null && !(element is MR.Gestures.AbsoluteLayout) && !(element is Page))
            {
                var anchor = new Point(element.AnchorX * element.Width, element.AnchorY * element.Height);
                point = new Point((point.X - anchor.X) * element.Scale + anchor.X + element.TranslationX + element.X,
                    (point.Y - anchor.Y) * element.Scale + anchor.Y + element.TranslationY + element.Y);
                element = element.Parent as VisualElement;
            }
            return point;
        }

        static string Source(ImageSource source) => source is FileImageSource file ? file.File : source?.ToString() ?? "(none)";

        static string ColorName(Color color)
        {
            foreach (var field in typeof(Color).GetFields(BindingFlags.Public | BindingFlags.Static).Where(f => f.FieldType == typeof(Color)))
                if ((Color)field.GetValue(null) == color) return field.Name;
            return color.ToHex();
        }

        /// <summary>The visible elements below this one, in order.</summary>
        static IEnumerable<Element> Visible(Element element)
        {
            foreach (var child in ((IElementController)element).LogicalChildren)
            {
                if (child is VisualElement visual && !visual.IsVisible) continue;
                if (child is Cell) continue;
                yield return child;
                if (child is ListView) continue;
                foreach (var grandChild in Visible(child)) yield return grandChild;
            }
        }

        /// <summary>x:Name of each element, read from the fields of the page and the app's own controls.</summary>
        static Dictionary<Element, string> Names(Page page)
        {
            var names = new Dictionary<Element, string>();
            foreach (var owner in Enumerable.Prepend(Visible(page), (Element)page))
            {
                if (owner.GetType().Assembly == typeof(View).Assembly) continue;
                foreach (var field in owner.GetType().GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public))
                {
                    if (typeof(Element).IsAssignableFrom(field.FieldType) && field.GetValue(owner) is Element named && !names.ContainsKey(named))
                        names[named] = field.Name;
                }
            }
            return names;
        }

        public string Execute(string line)
        {
            var words = line.Split(' ', 2);
            var command = words[0];
            var rest = words.Length > 1 ? words[1] : "";
            switch (command)
            {
                case "screen":
                    return null;
                case "wait":
                    return Wait(rest);
                case "photo":
                    Plugin.Media.MediaImplementation.NextPicture = Path.GetFullPath(rest);
                    return null;
            }
            string answer = null;
            PhonePlatform.Ui.Invoke(() => answer = ExecuteOnUi(command, rest));
            return answer;
        }

        string Wait(string text)
        {
            var watch = Stopwatch.StartNew();
            while (watch.ElapsedMilliseconds < 60000)
            {
                if (Render().Contains(text)) return null;
                Thread.Sleep(100);
            }
            return "timeout: \"" + text + "\" not on the screen";
        }

        string ExecuteOnUi(string command, string rest)
        {
            var page = PhonePlatform.TopPage;
            var names = Names(page);
            var elements = Visible(page).ToList();
            Element Find(string name) => elements.FirstOrDefault(e => names.TryGetValue(e, out var n) && n == name);

            if (command == "answer")
                return PhonePlatform.Answer(rest) ? null : "no open alert has a button \"" + rest + "\"";
            lock (PhonePlatform.Dialogs)
                if (PhonePlatform.Dialogs.Count > 0) return "an alert is open: answer it first";

            var args = rest.Split(' ');
            switch (command)
            {
                case "tap":
                    if (args.Length == 3 && Find(args[0]) is MR.Gestures.AbsoluteLayout map)
                    {
                        map.RaiseTapped(new Point(double.Parse(args[1]), double.Parse(args[2])));
                        return null;
                    }
                    var button = elements.OfType<Button>().FirstOrDefault(b => names.TryGetValue(b, out var n) && n == rest)
                        ?? elements.OfType<Button>().FirstOrDefault(b => b.Text == rest);
                    if (button != null)
                    {
                        // A disabled button on a device just ignores the touch. Here the command
                        // returns this message and raises none of the button's events.
                        if (!button.IsEnabled) return "button \"" + rest + "\" is disabled";
                        var controller = (IButtonController)button;
                        controller.SendPressed();
                        controller.SendReleased();
                        controller.SendClicked();
                        return null;
                    }
                    foreach (var editor in elements.OfType<SfImageEditor>())
                    {
                        var item = editor.ToolbarSettings.ToolbarItems.FirstOrDefault(t => t.Text == rest || t.Name == rest);
                        if (item != null) { editor.ToolbarSettings.Select(item); return null; }
                    }
                    var tapped = elements.OfType<View>().FirstOrDefault(v => v.GestureRecognizers.OfType<TapGestureRecognizer>().Any() &&
                        ((names.TryGetValue(v, out var n) && n == rest) || (v is Image i && i.Source is FileImageSource f && Path.GetFileNameWithoutExtension(f.File) == rest)));
                    if (tapped != null)
                    {
                        // Each tap recognizer on the view fires once, whatever its
                        // NumberOfTapsRequired. On a device, a recognizer that needs two taps
                        // would not fire on a single tap.
                        foreach (var gesture in tapped.GestureRecognizers.OfType<TapGestureRecognizer>()) gesture.SendTapped(tapped);
                        return null;
                    }
                    return "nothing to tap called \"" + rest + "\"";
                case "type":
                    var entry = Find(args[0]) as Entry;
                    if (entry == null) return "no entry called \"" + args[0] + "\"";
                    // The whole text is set in one assignment, so TextChanged fires once with the
                    // final text. Typing on a device changes Text once per key. For example, "type
                    // name Ann Lee" makes args[0] "name" (4 characters), and the substring from 5
                    // gives "Ann Lee".
                    entry.Text = rest.Length > args[0].Length ? rest.Substring(args[0].Length + 1) : "";
                    return null;
                case "enter":
                    if (!(Find(rest) is Entry completed)) return "no entry called \"" + rest + "\"";
                    ((IEntryController)completed).SendCompleted();
                    return null;
                case "pick":
                    if (!(Find(args[0]) is Picker picker)) return "no picker called \"" + args[0] + "\"";
                    picker.SelectedIndex = int.Parse(args[1]);
                    return null;
                case "row":
                    if (!(Find(args[0]) is ListView list)) return "no list called \"" + args[0] + "\"";
                    var index = int.Parse(args[1]);
                    var cells = list.TemplatedItems.ToList();
                    if (index < 0 || index >= cells.Count) return "no row " + index;
                    if (args.Length > 2)
                    {
                        var text = string.Join(" ", args.Skip(2));
                        var rowButton = Visible(((ViewCell)cells[index]).View).OfType<Button>().FirstOrDefault(b => b.Text == text);
                        if (rowButton == null) return "row " + index + " has no button \"" + text + "\"";
                        ((IButtonController)rowButton).SendClicked();
                        return null;
                    }
                    list.NotifyRowTapped(index, cells[index]);
                    return null;
                case "scan":
                    if (!(page is ZXing.Net.Mobile.Forms.ZXingScannerPage scanner)) return "the barcode camera is not open";
                    var result = scanner.HoldUp(Path.GetFullPath(rest));
                    return result == null ? "the camera reads no code" : null;
                case "pinch":
                    if (!(Find(args[0]) is View pinched)) return "no view called \"" + args[0] + "\"";
                    var origin = new Point(double.Parse(args[2]), double.Parse(args[3]));
                    foreach (var pinch in pinched.GestureRecognizers.OfType<PinchGestureRecognizer>())
                    {
                        // The whole pinch arrives as one update carrying the given scale, between
                        // start and end. A pinch on a device sends many small updates in between.
                        pinch.SendPinchStarted(pinched, origin);
                        pinch.SendPinch(pinched, double.Parse(args[1]), origin);
                        pinch.SendPinchEnded(pinched);
                    }
                    return null;
                case "pan":
                    if (!(Find(args[0]) is View panned)) return "no view called \"" + args[0] + "\"";
                    foreach (var pan in panned.GestureRecognizers.OfType<PanGestureRecognizer>())
                    {
                        // The pan is one update with the whole offset, from one touch point. A
                        // drag on a device reports its offset in many steps.
                        pan.SendPanStarted(panned, 1);
                        pan.SendPan(panned, double.Parse(args[1]), double.Parse(args[2]), 1);
                        pan.SendPanCompleted(panned, 1);
                    }
                    return null;
                case "back":
                    if (page.SendBackButtonPressed()) return null;
                    if (PhonePlatform.ModalStack.Count > 0) { PhonePlatform.Application.MainPage.Navigation.PopModalAsync(); return null; }
                    if (PhonePlatform.Application.MainPage is NavigationPage navigation && navigation.StackDepth > 1) { navigation.PopAsync(); return null; }
                    // On Android, an unhandled back at the first page closes the activity. Here
                    // the app keeps running and only this message comes back.
                    return "the first page: back leaves the app";
                default:
                    return "unknown command \"" + command + "\"";
            }
        }
    }
}
