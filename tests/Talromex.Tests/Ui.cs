using System.Reflection;
using System.Windows.Forms;

namespace Talromex.Tests;

/// <summary>Drives the program's screens as a user would: fills their controls and clicks.</summary>
internal static class Ui
{
    public static T Control<T>(object form, string field) =>
        (T)form.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic)!.GetValue(form)!;

    public static void Type(object form, string field, string text) => Control<Control>(form, field).Text = text;

    public static void Pick(object form, string field, object item) => Control<ComboBox>(form, field).SelectedItem = item;

    /// <summary>
    /// Clicks the button and answers every message box that the click shows; returns how many
    /// were shown.
    /// </summary>
    public static int Click(object form, string button, DialogResult answer = DialogResult.OK) =>
        Answering(answer, () => Control<Button>(form, button).PerformClick());

    /// <summary>Pumps messages until the condition holds, answering message boxes meanwhile.</summary>
    public static void WaitFor(Func<bool> condition, int seconds = 60) => Answering(DialogResult.OK, () =>
    {
        var until = DateTime.UtcNow.AddSeconds(seconds);
        while (!condition() && DateTime.UtcNow < until)
        {
            Application.DoEvents();
            System.Threading.Thread.Sleep(20);
        }
        Assert.True(condition(), "timed out");
    });

    public static int Answering(DialogResult answer, Action action)
    {
        var shown = 0;
        using var timer = new Timer { Interval = 50 };
        timer.Tick += (_, _) =>
        {
            foreach (var box in Application.OpenForms.Cast<Form>().Where(f => f.GetType().Name == "MessageBoxForm").ToList())
            {
                shown++;
                box.DialogResult = answer;
                box.Close();
            }
        };
        timer.Start();
        action();
        return shown;
    }

    /// <summary>The texts of a grid's cells in the given column.</summary>
    public static List<string> Column(object form, string grid, int column) =>
        Control<DataGridView>(form, grid).Rows.Cast<DataGridViewRow>().Select(r => Convert.ToString(r.Cells[column].Value) ?? "").ToList();
}
