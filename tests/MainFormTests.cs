/*
 * These tests drive MainForm only through its controls: each test opens a shown form, sets
 * pickers, check boxes or spinners, and reads the text boxes and status label that the form
 * refills after each input. The constructor deletes the per-user settings file before every test,
 * so each first form starts from defaults. Persistence tests close forms to write that file and
 * then open new ones to read it back. The alarm test reads a private timer by reflection.
 */
using System.Globalization;
using System.Reflection;

// The forms share one settings file and one display, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ZeitrechnerWinForms.Tests;

public sealed class MainFormTests : IDisposable
{
    /// <summary>
    /// This is the file MainForm loads on opening and writes on closing. It must match the form's
    /// own path, or the delete in the constructor leaves saved state in place between tests.
    /// </summary>
    private static readonly string SettingsPath = Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "SyraTor", "Zeitrechner", "settings.json");

    /// <summary>
    /// The order matters: assertions compare against arrays in this order, and Take(3) picks worked
    /// time, break and difference.
    /// </summary>
    private static readonly string[] ResultBoxes = ["txtArbeitszeit", "txtPause", "txtDifferenz", "txtFeierabend", "txtGenauGehen"];

    /// <summary>
    /// One test can open several forms, so each one is kept here for Dispose.
    /// </summary>
    private readonly List<MainForm> _forms = [];

    public MainFormTests()
    {
        // xUnit builds a new instance for each test, so this delete runs before every test.
        if (File.Exists(SettingsPath)) File.Delete(SettingsPath);
    }

    public void Dispose()
    {
        foreach (var form in _forms) form.Dispose();
    }

    /// <summary>
    /// Creates and shows the form as Program does, so buttons can be clicked and closing saves.
    /// </summary>
    private MainForm Open()
    {
        var form = new MainForm();
        _forms.Add(form);
        form.Show();
        return form;
    }

    /// <summary>
    /// Searching all children finds controls inside nested containers. Single and the cast fail the
    /// test if the name matches no control, several controls or a control of another type.
    /// </summary>
    private static T Find<T>(Control form, string name) where T : Control
        => (T)form.Controls.Find(name, true).Single();

    private static IEnumerable<Control> All(Control parent)
        => parent.Controls.Cast<Control>().SelectMany(c => All(c).Prepend(c));

    private static T Accessible<T>(Control form, string name) where T : Control
        => All(form).OfType<T>().Single(c => c.AccessibleName == name);

    /// <summary>
    /// Gives today's date at the parsed time, for example "23:30" becomes today 23:30. Invariant
    /// culture keeps parsing independent of machine settings.
    /// </summary>
    private static DateTime At(string time) => DateTime.Today.Add(TimeSpan.Parse(time, CultureInfo.InvariantCulture));

    private static void Set(Control form, string picker, string time) => Find<DateTimePicker>(form, picker).Value = At(time);

    private static string Time(Control form, string picker) => Find<DateTimePicker>(form, picker).Value.ToString("HH:mm", CultureInfo.InvariantCulture);

    private static void Check(Control form, string box, bool on) => Find<CheckBox>(form, box).Checked = on;

    private static string Text(Control form, string name) => Find<Control>(form, name).Text;

    [Fact]
    public void Recalculate_FillsResultsFromActiveBlocks()
    {
        var form = Open();
        Set(form, "dtpKommt1", "07:00");
        Set(form, "dtpKommt2", "13:00");
        Set(form, "dtpGeht2", "16:00");
        // Block 3 stays unchecked, so its times are left out.
        Set(form, "dtpKommt3", "20:00");
        Set(form, "dtpGeht3", "23:00");

        // Blocks 1 and 2 give 05:00 + 03:00 = 08:00 worked, and their 01:00 gap exceeds the 00:30
        // minimum, so it is the break and the difference is +00:00. The expected 15:30 equals
        // 07:00 + 08:00 target + 00:30 minimum.
        Assert.Equal(["08:00", "01:00", "+00:00", "15:30", "16:00"], ResultBoxes.Select(name => Text(form, name)));
        Assert.Equal("Ziel erreicht. Du bist 00:00 über Soll.", Text(form, "lblStatus"));
        // Each result row has its caption, and its box cannot be overwritten.
        Assert.Equal(["Arbeitszeit", "Ist-Pause", "Differenz", "Feierabend", "Genau gehen"],
            new[] { "lblArbeitszeit", "lblIstPause", "lblDifferenz", "lblFeierabend", "lblGenauGehen" }.Select(name => Text(form, name)));
        Assert.All(ResultBoxes, name => Assert.True(Find<TextBox>(form, name).ReadOnly));
    }

    [Theory]
    // A 00:15 gap still counts the 00:30 minimum break.
    [InlineData("06:00", "12:00", "12:15", "14:30", "08:00", "00:30", "+00:00", "Ziel erreicht. Du bist 00:00 über Soll.")]
    // Gaps that cover the minimum leave no break owed.
    [InlineData("06:00", "10:00", "11:00", "12:00", "05:00", "01:00", "-03:00", "Es fehlen noch 03:00 Arbeitszeit bis zum Soll.")]
    // Touching blocks are allowed and still owe the whole minimum break.
    [InlineData("06:00", "09:00", "09:00", "12:00", "05:30", "00:30", "-02:30", "Es fehlen noch 02:30 Arbeitszeit bis zum Soll. Offene Pflichtpause: 00:30.")]
    // A break longer than the span floors the worked time at zero.
    [InlineData("06:00", "06:10", "06:10", "06:10", "00:00", "00:30", "-08:00", "Es fehlen noch 08:00 Arbeitszeit bis zum Soll. Offene Pflichtpause: 00:30.")]
    public void Recalculate_CountsTheLargerBreakAndReportsShortfall(
        string start1, string end1, string start2, string end2, string worked, string pause, string difference, string status)
    {
        // Expected worked time is the span from first start to last end, minus the larger of gap
        // and minimum break. In the first case: 06:00–14:30 is 08:30, and 08:30 − max(00:15,
        // 00:30) = 08:00.
        var form = Open();
        Set(form, "dtpKommt1", start1);
        Set(form, "dtpGeht1", end1);
        Set(form, "dtpKommt2", start2);
        Set(form, "dtpGeht2", end2);

        Assert.Equal([worked, pause, difference], ResultBoxes.Take(3).Select(name => Text(form, name)));
        Assert.Equal(status, Text(form, "lblStatus"));
    }

    [Theory]
    [InlineData(false, "12:00", "Mindestens einen Zeitraum aktivieren.")]
    [InlineData(true, "05:00", "Ein Ende liegt vor dem Start (Block 1).")]
    [InlineData(true, "13:00", "Zeiträume überlappen sich. Das muss sauber getrennt sein.")]
    public void Recalculate_ReportsInvalidBlocks(bool active, string end1, string status)
    {
        var form = Open();
        Check(form, "chk1", active);
        Check(form, "chk2", active);
        // With both blocks on, 05:00 ends block 1 before its 06:00 start, and 13:00 runs into
        // block 2, which starts at 12:30. With both blocks off, the end time is irrelevant.
        Set(form, "dtpGeht1", end1);

        Assert.Equal(status, Text(form, "lblStatus"));
        // Any invalid input shows the placeholder instead of a leaving time.
        Assert.Equal("--:--", Text(form, "txtGenauGehen"));
    }

    [Fact]
    public void Zuruecksetzen_RestoresDefaults()
    {
        var form = Open();
        Check(form, "chk2", false);
        Check(form, "chk3", true);
        Set(form, "dtpKommt3", "15:00");
        Set(form, "dtpGeht1", "10:00");
        Set(form, "dtpSollArbeitszeit", "09:00");
        Set(form, "dtpMindestpause", "00:45");

        Find<Button>(form, "btnZuruecksetzen").PerformClick();

        // There are five blocks, and reset turns only the first two back on.
        Assert.Equal([true, true, false, false, false], Enumerable.Range(1, 5).Select(i => Find<CheckBox>(form, $"chk{i}").Checked));
        Assert.Equal(["06:00", "12:00", "12:30", "14:30", "00:00", "00:00"],
            new[] { "dtpKommt1", "dtpGeht1", "dtpKommt2", "dtpGeht2", "dtpKommt3", "dtpGeht3" }.Select(name => Time(form, name)));
        // Pickers of an unchecked block are disabled.
        Assert.False(Find<DateTimePicker>(form, "dtpKommt3").Enabled);
        Assert.Equal(["08:00", "00:30"], new[] { "dtpSollArbeitszeit", "dtpMindestpause" }.Select(name => Time(form, name)));
        Assert.Equal(["08:00", "00:30", "+00:00", "14:30", "14:30"], ResultBoxes.Select(name => Text(form, name)));
    }

    [Fact]
    public void Alarm_IsArmedOnlyForAValidLeavingTimeAhead()
    {
        var form = Open();
        var alarm = All(form).OfType<CheckBox>().Single(c => c.Text == "Wecker aktivieren");
        // If the field is renamed, GetField returns null and the test fails here with an
        // exception.
        var timer = (System.Windows.Forms.Timer)typeof(MainForm)
            .GetField("_alarmTimer", BindingFlags.NonPublic | BindingFlags.Instance)!.GetValue(form)!;
        // One late block leaves tomorrow morning, always ahead.
        Check(form, "chk2", false);
        Set(form, "dtpGeht1", "23:30");
        // The end is moved first so the block never has its end before its start. 23:00 + 08:00 +
        // 00:30 leaves at 07:30 the next day.
        Set(form, "dtpKommt1", "23:00");

        alarm.Checked = true;
        Assert.True(timer.Enabled);

        // 22:00 now lies before the 23:00 start, so the result is invalid. Restoring it re-arms
        // the timer, which shows the timer follows each recalculation.
        Set(form, "dtpGeht1", "22:00");
        Assert.False(timer.Enabled);
        Set(form, "dtpGeht1", "23:30");
        Assert.True(timer.Enabled);

        // Reset also clears the alarm check box and stops the timer.
        Find<Button>(form, "btnZuruecksetzen").PerformClick();
        Assert.False(alarm.Checked);
        Assert.False(timer.Enabled);

        // Start 00:00 with no target and no break leaves at midnight, already past.
        Check(form, "chk2", false);
        Set(form, "dtpKommt1", "00:00");
        Set(form, "dtpGeht1", "00:00");
        Set(form, "dtpSollArbeitszeit", "00:00");
        Set(form, "dtpMindestpause", "00:00");
        alarm.Checked = true;
        Assert.Equal("00:00", Text(form, "txtGenauGehen"));
        Assert.False(timer.Enabled);
    }

    [Theory]
    [InlineData("08:00", "+", 2, 30, "10:30")]
    [InlineData("23:00", "+", 2, 0, "01:00")]
    [InlineData("01:00", "-", 2, 15, "22:45")]
    public void Zeitrechnung_AddsOrSubtractsAndWrapsPastMidnight(string start, string operation, int hours, int minutes, string result)
    {
        var form = Open();
        // These inputs are found by AccessibleName rather than by control Name.
        Accessible<DateTimePicker>(form, "Ausgangsuhrzeit").Value = At(start);
        Accessible<ComboBox>(form, "Rechenoperation").SelectedItem = operation;
        Accessible<NumericUpDown>(form, "Stunden").Value = hours;
        Accessible<NumericUpDown>(form, "Minuten").Value = minutes;

        Assert.Equal(result, Accessible<TextBox>(form, "Ergebnis der Zeitrechnung").Text);
    }

    [Fact]
    public void Persistence_RestoresInputsSavedOnClosing()
    {
        var form = Open();
        Check(form, "chk3", true);
        Set(form, "dtpKommt3", "15:00");
        Set(form, "dtpGeht3", "16:30");
        // Closing the shown form writes the settings file.
        form.Close();
        // The second save replaces the file the first one created.
        form = Open();
        Set(form, "dtpSollArbeitszeit", "07:45");
        form.Close();

        form = Open();
        // The second form loaded block 3 from the first file and saved it again alongside the new
        // target.
        Assert.True(Find<CheckBox>(form, "chk3").Checked);
        Assert.Equal(["15:00", "16:30", "07:45"], new[] { "dtpKommt3", "dtpGeht3", "dtpSollArbeitszeit" }.Select(name => Time(form, name)));
        Assert.Equal("14:45", Text(form, "txtGenauGehen"));
    }

    [Theory]
    [InlineData(2, 5, "60")]
    [InlineData(1, 4, "60")]
    [InlineData(1, 5, "1440")]
    [InlineData(1, 5, "6x0")]
    public void Persistence_IgnoresInvalidFile(int version, int rows, string target)
    {
        // Each case changes one value from a baseline of version 1, five rows and target 60. The
        // target 1440 is a full day, and 6x0 makes the JSON malformed.
        var row = "{\"Enabled\":true,\"StartMinutes\":60,\"EndMinutes\":120}";
        Directory.CreateDirectory(Path.GetDirectoryName(SettingsPath)!);
        // Doubled braces in the interpolated string produce literal JSON braces.
        File.WriteAllText(SettingsPath,
            $"{{\"Version\":{version},\"TargetMinutes\":{target},\"PauseMinutes\":0,\"Rows\":[{string.Join(",", Enumerable.Repeat(row, rows))}]}}");

        var form = Open();

        // Block 3 off, an 08:00 target and a 14:30 leaving time are the defaults, so the file was
        // discarded rather than partly applied.
        Assert.False(Find<CheckBox>(form, "chk3").Checked);
        Assert.Equal("08:00", Time(form, "dtpSollArbeitszeit"));
        Assert.Equal("14:30", Text(form, "txtGenauGehen"));
    }
}
