using Avalonia.Controls;
using Avalonia.Interactivity;

namespace RotoStation;

public partial class SettingsWindow : Window
{
    private readonly SettingsViewModel _vm = new();

    public SettingsWindow()
    {
        InitializeComponent();

        DataContext = _vm;

        CancelButton.Click += (_, _) => Close(false);
        SaveButton.Click += (_, _) =>
        {
            // When Apply rejects the input, the window stays open and nothing is saved, applied or
            // restarted.
            if (!_vm.Apply())
                return;

            SettingsStore.Save(App.Settings);
            L.Loc.SetLanguage(App.PickLanguage(App.Settings.Language));
            App.ApplyTheme(App.Settings.Theme);
            // Restart the rotor poller so new port/baud/model/offset and the
            // simulated toggle take effect without an app restart.
            App.Rotor.Start(App.Settings);
            // Dialog result true marks a completed save; Cancel returns false.
            Close(true);
        };
    }
}
