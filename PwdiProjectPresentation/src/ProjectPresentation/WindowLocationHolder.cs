/*
 * Remembers a window's position, size and state in an application setting whose property name is
 * passed in, and finds that property by reflection. In one mode the placement is restored when the
 * window becomes visible and saved when it is hidden. In the other mode it is restored on Loaded
 * and saved on Closing. The stored text is five semicolon-separated fields written with the
 * invariant culture.
 */
using System;
using System.Globalization;
using System.Windows;
using PwdiProjectPresentation.Properties;

namespace PwdiProjectPresentation.ProjectPresentation
{
    public class WindowLocationHolder
    {
        private const char Delimiter = ';';

        private readonly string _locationStorage;
        private readonly Window _wnd;
        private readonly bool _resetSizeToContent;

        public WindowLocationHolder(Window wnd, string location, bool handleVisibilityChange = false)
        {
            _locationStorage = location;
            _wnd = wnd;
            if (handleVisibilityChange)
            {
                wnd.IsVisibleChanged += Wnd_IsVisibleChanged;
                return;
            }
            // Only the Loaded/Closing mode switches SizeToContent to Manual after restoring, so
            // content sizing does not replace the restored width and height.
            _resetSizeToContent = true;
            wnd.Loaded += (s, e) => LoadPosition();
            wnd.Closing += (s, e) => SavePosition();
        }

        private void Wnd_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if ((bool)e.NewValue)
            {
                LoadPosition();
                return;
            }
            SavePosition();
        }

        private void SavePosition()
        {
            // A name that matches no settings property makes both saving and loading do nothing.
            var property = Settings.Default.GetType().GetProperty(_locationStorage);
            if (property == null)
                return;

            // A minimized window has off-screen bounds; the last saved placement is kept instead.
            if (_wnd.WindowState == WindowState.Minimized)
                return;

            var culture = CultureInfo.InvariantCulture;
            // Example: a normal window at 100,50 sized 800 by 600 is stored as
            // "100;50;800;600;Normal".
            var location = string.Concat(_wnd.Left.ToString(culture), Delimiter,
                                         _wnd.Top.ToString(culture), Delimiter,
                                         _wnd.ActualWidth.ToString(culture), Delimiter,
                                         _wnd.ActualHeight.ToString(culture), Delimiter,
                                         _wnd.WindowState);
            property.SetValue(Settings.Default, location);
            Settings.Default.Save();
        }

        private void LoadPosition()
        {
            var property = Settings.Default.GetType().GetProperty(_locationStorage);
            if (property == null)
                return;

            var location = property.GetValue(Settings.Default) as string;
            if (location == null)
                return;

            var parts = location.Split(Delimiter);
            // Text with fewer than five fields, such as an empty setting, leaves the window as
            // laid out.
            if (parts.Length < 5)
                return;

            try
            {
                var culture = CultureInfo.InvariantCulture;
                // Values are applied in order, so a parse failure part-way leaves the earlier
                // values set and the rest unchanged.
                _wnd.Left = double.Parse(parts[0], culture);
                _wnd.Top = double.Parse(parts[1], culture);
                _wnd.Width = double.Parse(parts[2], culture);
                _wnd.Height = double.Parse(parts[3], culture);
                _wnd.WindowState = (WindowState)Enum.Parse(typeof(WindowState), parts[4]);
                if (_resetSizeToContent)
                    _wnd.SizeToContent = SizeToContent.Manual;
            }
            catch
            {
            }
        }
    }
}
