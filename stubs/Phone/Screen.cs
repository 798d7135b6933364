// Stand-in for the phone's screen and touch on the Xamarin.Forms platform: what the top page shows, taps, typing, back.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using Xamarin.Forms;

namespace PhoneStandIn
{
    public partial class Phone
    {
        // Something on the screen a finger can reach: its text, what a tap does, the row it sits in.
        class Target
        {
            public string Text;
            public Action Tap;
            public string Row;
            public List<string> Names;
            public VisualElement Input;
        }

        // The page the user looks at: the top popup, else the leaf of the top modal or main page.
        public Page TopPage => Run(() => Chain().Last());

        // The top page as text: loading, title, toolbar, tabs, menu, then its labels, buttons, inputs and list rows.
        public string Screen() => Run(() =>
        {
            var lines = new List<string>();
            var chain = Chain();
            var leaf = chain.Last();
            if (_loading != null)
                lines.Add("(loading: " + _loading + ")");
            lines.Add("== " + leaf.Title + " ==");
            var toolbar = chain.SelectMany(p => p.ToolbarItems).Select(t => t.Text).ToList();
            if (toolbar.Count > 0)
                lines.Add("toolbar: " + string.Join(" | ", toolbar));
            foreach (var tabs in chain.OfType<TabbedPage>())
                lines.Add("tabs: " + string.Join(" | ", tabs.Children.Select(c => c == tabs.CurrentPage ? "*" + c.Title + "*" : c.Title)));
            foreach (var flyout in chain.OfType<FlyoutPage>().Where(f => !f.IsPresented))
                lines.Add("menu: " + flyout.Flyout.Title);
            Walk(leaf, null, lines, new List<Target>());
            return string.Join(Environment.NewLine, lines) + Environment.NewLine;
        });

        // Taps what shows the text (exact, else a part of it): toolbar item, tab, menu, button,
        // tappable view, list row, or a row's button or context action; row narrows it to one list row.
        public void Tap(string text, string row = null)
        {
            Run(() =>
            {
                var targets = Targets().Where(t => t.Tap != null && (row == null || (t.Row != null && t.Row.Contains(row)))).ToList();
                var target = targets.FirstOrDefault(t => t.Text == text)
                    ?? targets.FirstOrDefault(t => t.Text != null && t.Text.IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0)
                    ?? throw new InvalidOperationException($"Nothing to tap shows '{text}'{(row == null ? "" : " in row '" + row + "'")}:{Environment.NewLine}{Screen()}");
                target.Tap();
            });
            Settle();
        }

        // Types into the Entry, SearchBar or Editor named by StyleId, AutomationId, placeholder or the
        // label beside it, and completes it; on a Switch "on"/"off", on a Slider a number.
        public void Type(string name, string text)
        {
            Run(() =>
            {
                var input = Targets().FirstOrDefault(t => t.Input != null && t.Names.Contains(name))?.Input
                    ?? throw new InvalidOperationException($"No input named '{name}':{Environment.NewLine}{Screen()}");
                switch (input)
                {
                    case Switch s:
                        s.IsToggled = text == "on" || text == "true";
                        break;
                    case Slider s:
                        s.Value = double.Parse(text, CultureInfo.InvariantCulture);
                        break;
                    default:
                        input.SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, true);
                        ((InputView)input).Text = text;
                        if (input is Entry entry)
                            entry.SendCompleted();
                        else if (input is Editor editor)
                            editor.SendCompleted();
                        else if (input is SearchBar bar)
                            bar.OnSearchButtonPressed();
                        input.SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, false);
                        break;
                }
            });
            Settle();
        }

        // The Android back button: a popup first, then an open menu, then the top page (which pops
        // itself from its navigation or the modal stack); the main page's root leaves the app.
        public void Back()
        {
            Run(() =>
            {
                if (_popups.Count > 0)
                {
                    if (!_popups.Last().SendBackButtonPressed())
                        PopPopup();
                    return;
                }
                var root = RootPage();
                var flyout = Chain().OfType<FlyoutPage>().FirstOrDefault(f => f.IsPresented);
                if (flyout != null)
                    flyout.IsPresented = false;
                else if (!root.SendBackButtonPressed())
                    Print("app closed");
            });
            Settle();
        }

        // Pulls the first pull-to-refresh list on the top page.
        public void Refresh()
        {
            Run(() =>
            {
                var list = ((IElementController)Chain().Last()).Descendants().OfType<ListView>().First(l => l.IsPullToRefreshEnabled && l.IsVisible);
                list.SetValueFromRenderer(ListView.IsRefreshingProperty, true);
                list.SendRefreshing();
            });
            Settle();
        }

        bool Refreshing() => Chain().LastOrDefault() is IElementController top && top.Descendants().OfType<ListView>().Any(l => l.IsRefreshing);

        List<Page> Chain()
        {
            var chain = new List<Page>();
            var page = _popups.Count > 0 ? _popups.Last() : RootPage();
            while (page != null)
            {
                chain.Add(page);
                page = page is FlyoutPage f ? (f.IsPresented ? f.Flyout : f.Detail) : (page as IPageContainer<Page>)?.CurrentPage;
            }
            return chain;
        }

        List<Target> Targets()
        {
            var chain = Chain();
            var targets = new List<Target>();
            foreach (var item in chain.SelectMany(p => p.ToolbarItems))
                targets.Add(new Target { Text = item.Text, Tap = ((IMenuItemController)item).Activate });
            foreach (var tabs in chain.OfType<TabbedPage>())
                foreach (var child in tabs.Children)
                    targets.Add(new Target { Text = child.Title, Tap = () => tabs.CurrentPage = child });
            foreach (var flyout in chain.OfType<FlyoutPage>().Where(f => !f.IsPresented))
                targets.Add(new Target { Text = flyout.Flyout.Title, Tap = () => flyout.IsPresented = true });
            Walk(chain.Last(), null, new List<string>(), targets);
            return targets;
        }

        // Walks what an element shows: texts go to lines, tappable things and inputs to targets; tap is
        // what touching a plain text here does (a row or a gesture around it).
        void Walk(Element element, Action tap, List<string> lines, List<Target> targets)
        {
            if (element is VisualElement visual && !visual.IsVisible)
                return;
            if (element is View view && view.GestureRecognizers.OfType<TapGestureRecognizer>().FirstOrDefault() is TapGestureRecognizer gesture)
                tap = () => gesture.SendTapped(view);
            switch (element)
            {
                case Label label:
                    Show(label.Text, tap, lines, targets);
                    return;
                case Button button:
                    var caption = string.IsNullOrEmpty(button.Text) ? ImageName(button.ImageSource) : button.Text;
                    lines.Add("[" + caption + "]");
                    targets.Add(new Target { Text = caption, Tap = button.SendClicked });
                    return;
                case InputView input when input is Entry || input is Editor || input is SearchBar:
                    var placeholder = (string)input.GetValue(input is Editor ? Editor.PlaceholderProperty : input is Entry ? Entry.PlaceholderProperty : SearchBar.PlaceholderProperty);
                    lines.Add("{" + placeholder + ": " + input.Text + "}");
                    targets.Add(new Target { Input = input, Names = Names(input, placeholder) });
                    return;
                case Switch toggle:
                    lines.Add(toggle.IsToggled ? "(on)" : "(off)");
                    targets.Add(new Target { Input = toggle, Names = Names(toggle, null) });
                    return;
                case Slider slider:
                    lines.Add("<" + slider.Value.ToString(CultureInfo.InvariantCulture) + ">");
                    targets.Add(new Target { Input = slider, Names = Names(slider, null) });
                    return;
                case ListView list:
                    WalkList(list, lines, targets);
                    return;
            }
            foreach (var child in ((IElementController)element).LogicalChildren.ToList())
                Walk(child, tap, lines, targets);
        }

        void WalkList(ListView list, List<string> lines, List<Target> targets)
        {
            var controller = (IListViewController)list;
            if (controller.HeaderElement != null)
                Walk(controller.HeaderElement, null, lines, targets);
            var items = (ITemplatedItemsList<Cell>)list.TemplatedItems;
            if (list.IsGroupingEnabled)
                for (var g = 0; g < items.Count; g++)
                {
                    var group = items.GetGroup(g);
                    var header = Row(group.HeaderContent, null, targets);
                    if (header != "")
                        lines.Add("# " + header);
                    for (var i = 0; i < group.Count; i++)
                    {
                        int gi = g, ii = i;
                        var cell = group[i];
                        lines.Add("- " + Row(cell, () => list.NotifyRowTapped(gi, ii, cell), targets));
                    }
                }
            else
                for (var i = 0; i < items.Count; i++)
                {
                    var ii = i;
                    var cell = items[i];
                    lines.Add("- " + Row(cell, () => list.NotifyRowTapped(ii, cell), targets));
                }
            if (controller.FooterElement != null)
                Walk(controller.FooterElement, null, lines, targets);
        }

        // One list row as text, its texts joined; its tappable things are marked with the row.
        string Row(Cell cell, Action tap, List<Target> targets)
        {
            var texts = new List<string>();
            var mine = new List<Target>();
            if (cell is ViewCell viewCell && viewCell.View != null)
                Walk(viewCell.View, tap, texts, mine);
            foreach (var action in cell.ContextActions)
                mine.Add(new Target { Text = action.Text, Tap = ((IMenuItemController)action).Activate });
            var row = string.Join(" | ", texts);
            foreach (var target in mine)
                target.Row = row;
            targets.AddRange(mine);
            return row;
        }

        static void Show(string text, Action tap, List<string> lines, List<Target> targets)
        {
            if (string.IsNullOrEmpty(text))
                return;
            lines.Add(text);
            targets.Add(new Target { Text = text, Tap = tap });
        }

        // An input's names: StyleId (x:Name), AutomationId, placeholder and the texts of labels beside it.
        static List<string> Names(VisualElement input, string placeholder)
        {
            var names = new List<string> { input.StyleId, input.AutomationId, placeholder };
            if (input.Parent is Layout layout)
                names.AddRange(((IElementController)layout).LogicalChildren.OfType<Label>().Select(l => l.Text));
            return names.Where(n => !string.IsNullOrEmpty(n)).ToList();
        }

        static string ImageName(ImageSource source) => source is FileImageSource file ? file.File : source is UriImageSource uri ? uri.Uri?.ToString() : "image";
    }
}
