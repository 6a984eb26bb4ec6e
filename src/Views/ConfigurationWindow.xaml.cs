/*
 * Code-behind for a configuration window bound to the injected view model, which also receives
 * each visibility change. Key presses in chord boxes become key-code lists that the view model
 * stores, keyed by the box's Tag. Typed text in the delay and decimal separator boxes is filtered
 * before it lands. Menu clicks go to the window mediator or shut down the application.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using CalleZo.Interfaces;
using CalleZo.ViewModels;
using WindowsInput.Events;

namespace CalleZo.Views;

/// <summary>
///     Interaction logic for ConfigurationWindow.xaml
/// </summary>
public partial class ConfigurationWindow : WindowBase
{
    private readonly ConfigurationViewModel _configurationViewModel;
    private readonly IWindowMediator _windowMediator;

    public ConfigurationWindow(ConfigurationViewModel configurationViewModel, IWindowMediator windowMediator)
    {
        InitializeComponent();
        _configurationViewModel = configurationViewModel;
        _windowMediator = windowMediator;
        DataContext = _configurationViewModel;
        IsVisibleChanged += _configurationViewModel.VisibilityChanged;
    }

    // Suppresses sound when Enter is pressed
    private void HandleKeyDown(object sender, KeyEventArgs e)
    {
        if (e.Key == Key.Enter)
            e.Handled = true;
    }

    /// <summary>
    /// The pressed modifiers, then the pressed key unless it is a modifier itself, become the
    /// chord of the button that the box's Tag names.
    /// </summary>
    private void RecordKeyChord(object sender, KeyEventArgs e)
    {
        // Marks the key handled so the chord is not also typed into the box.
        e.Handled = true;
        // Alt combinations arrive as Key.System with the real key in SystemKey, so Alt+F records
        // F, not System.
        Key key = e.Key == Key.System ? e.SystemKey : e.Key;
        var keyChord = new List<KeyCode>();
        if (Keyboard.Modifiers.HasFlag(ModifierKeys.Control))
            keyChord.Add(KeyCode.Ctrl);
        if (Keyboard.Modifiers.HasFlag(ModifierKeys.Shift))
            keyChord.Add(KeyCode.Shift);
        if (Keyboard.Modifiers.HasFlag(ModifierKeys.Alt))
            keyChord.Add(KeyCode.Alt);
        // A lone modifier press is already covered by the flags above, so pressing Ctrl alone
        // yields just [Ctrl].
        if (key is not (Key.LeftCtrl or Key.RightCtrl or Key.LeftShift or Key.RightShift or Key.LeftAlt or Key.RightAlt))
            keyChord.Add((KeyCode)KeyInterop.VirtualKeyFromKey(key));

        // The Tag must hold an integer string, or parsing throws.
        _configurationViewModel.SetKeyChord(int.Parse((string)((TextBox)sender).Tag), keyChord);
    }

    private void FilterDelayInputHandler(object textbox, TextCompositionEventArgs e)
    {
        e.Handled = NonNumericRegex().IsMatch(e.Text);

        if (e.Handled)
            return;

        // Validates the text as it would read after the input replaces the current selection.
        var fullText = GetCombinedText(textbox as TextBox, e.Text);

        // A lone "0" is allowed, but "05" is rejected.
        if (fullText.Length > 1 && fullText.StartsWith('0'))
            e.Handled = true;

        // Caps the delay at 10000, so "10001" is rejected.
        if (int.Parse(fullText) > 10000)
            e.Handled = true;
    }

    private static string GetCombinedText(TextBox textbox, string newText)
    {
        // With text "1234", selection start 1 and length 2, and input "9", the result is "1" + "9"
        // + "4" = "194".
        var beforeSelection = textbox.Text[..textbox.SelectionStart];
        var inserted = newText;
        var afterSelection = textbox.Text[(textbox.SelectionStart + textbox.SelectionLength)..];
        var fullText = $"{beforeSelection}{inserted}{afterSelection}";

        return fullText;
    }

    [GeneratedRegex("[^0-9]+")]
    private static partial Regex NonNumericRegex();

    // only allow one input character in the decimal separator textbox
    private void FilterDecimalInputHandler(object sender, TextCompositionEventArgs e)
    {
        // The selection is not subtracted, so a box holding one character rejects input until it
        // is cleared.
        if (((TextBox)sender).Text.Length + e.Text.Length > 1)
            e.Handled = true;
    }

    private void MenuItemDevices_Click(object sender, RoutedEventArgs e)
    {
        _windowMediator.FocusDevicesWindow();
    }

    private void MenuItemCloseWindow_Click(object sender, RoutedEventArgs e)
    {
        Close();
    }

    private void MenuItemCloseApp_Click(object sender, RoutedEventArgs e)
    {
        // Ends the whole application, whereas the close item above closes only this window.
        Application.Current.Shutdown();
    }

    private void MenuItemEula_Click(object sender, RoutedEventArgs e)
    {
        _windowMediator.FocusEulaWindow();
    }
}
