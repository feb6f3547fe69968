/*
 * Builds the main window of a work-time calculator and does all of its arithmetic. Each change to
 * a block's checkbox or time picker, or to the target and minimum-break pickers, runs Recalculate,
 * which fills the result boxes and passes the leaving time to the alarm. The alarm, a small
 * clock-time calculator and input persistence are added in code after InitializeComponent, so the
 * constructor's call order matters. Inputs are saved as JSON one second after the last edit and
 * when the form closes, and restored once at startup.
 */
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Media;
using System.Text.Json;
using Timer = System.Windows.Forms.Timer;

namespace ZeitrechnerWinForms;

public class MainForm : Form
{
    private Timer? _alarmTimer;
    private CheckBox? _alarmCheck;
    /// <summary>
    /// Leaving time the alarm waits for, with seconds cut to zero; null while no valid result
    /// exists.
    /// </summary>
    private DateTime? _alarmTime;
    /// <summary>
    /// Last time the alarm has fired, so a later Recalculate that yields the same leaving time does
    /// not arm the timer again.
    /// </summary>
    private DateTime? _lastAlarm;

    /// <summary>
    /// Adds the alarm checkbox as a sixth row under the five designer-built result rows and creates
    /// a one-second polling timer that only runs while an alarm is armed.
    /// </summary>
    private void InitializeAlarm()
    {
        _alarmCheck = new CheckBox
        {
            Text = "Wecker aktivieren", AutoSize = true, Anchor = AnchorStyles.Left, ForeColor = Color.DarkGreen
        };
        tableErgebnis.RowCount = 6;
        tableErgebnis.RowStyles.Add(new RowStyle(SizeType.AutoSize));
        tableErgebnis.Controls.Add(_alarmCheck, 0, 5);
        tableErgebnis.SetColumnSpan(_alarmCheck, 2);
        _alarmTimer = new Timer { Interval = 1000 };
        _alarmTimer.Tick += (_, _) => CheckAlarm();
        _alarmCheck.CheckedChanged += (_, _) => RefreshAlarm();
        // The timer is not in the designer's components container, so it is disposed here together
        // with the form.
        Disposed += (_, _) => _alarmTimer.Dispose();
    }

    /// <summary>
    /// Unchecks the box, which runs RefreshAlarm through CheckedChanged, then clears both times so
    /// a reset form can fire again at any time.
    /// </summary>
    private void ResetAlarm()
    {
        if (_alarmCheck is not null) _alarmCheck.Checked = false;
        _alarmTime = _lastAlarm = null;
        _alarmTimer?.Stop();
    }

    private void UpdateAlarmTime(DateTime? time)
    {
        // Cuts seconds off, so 16:45:37 becomes 16:45:00 and the alarm fires at the start of the
        // displayed minute.
        _alarmTime = time is { } t ? new DateTime(t.Year, t.Month, t.Day, t.Hour, t.Minute, 0) : null;
        RefreshAlarm();
    }

    /// <summary>
    /// Stops the timer, then restarts it only if the box is checked, a time is set, that time is
    /// still ahead and it differs from the one that already fired.
    /// </summary>
    private void RefreshAlarm()
    {
        if (_alarmTimer is null || _alarmCheck is null) return;
        _alarmTimer.Stop();
        if (_alarmCheck.Checked && _alarmTime is { } t && t > DateTime.Now && (_lastAlarm is null || t != _lastAlarm.Value))
            _alarmTimer.Start();
    }

    /// <summary>
    /// Runs on each timer tick and fires once the clock reaches the alarm time; earlier ticks
    /// return at once.
    /// </summary>
    private void CheckAlarm()
    {
        if (_alarmTime is not { } t || DateTime.Now < t) return;
        _alarmTimer?.Stop();
        // Recording the fired time before unchecking keeps RefreshAlarm from re-arming for the
        // same minute.
        _lastAlarm = t;
        if (_alarmCheck is not null) _alarmCheck.Checked = false;
        // A minimized window must be restored before Activate can bring it to the front with its
        // message box.
        if (WindowState == FormWindowState.Minimized) WindowState = FormWindowState.Normal;
        Activate();
        SystemSounds.Exclamation.Play();
        _ = MessageBox.Show(this, "Deine Sollarbeitszeit ist erreicht.", "Feierabend!", MessageBoxButtons.OK, MessageBoxIcon.Information);
    }

    /// <summary>
    /// Loads the embedded logo image, if present, into the top right of the header.
    /// </summary>
    private void AddSyraTorBranding()
    {
        using var resource = typeof(MainForm).Assembly.GetManifestResourceStream("SyraTorLogo.png");
        if (resource is null) return;
        // The image is copied into a new Bitmap so it no longer needs the stream, which GDI+
        // otherwise requires to stay open; both the stream and this temporary image are disposed
        // when the method ends.
        using var image = Image.FromStream(resource);
        var logo = new PictureBox
        {
            Name = "picSyraTorLogo",
            Image = new Bitmap(image),
            SizeMode = PictureBoxSizeMode.Zoom,
            Size = new Size(148, 48),
            Location = new Point(panelHeader.ClientSize.Width - 168, 24),
            Anchor = AnchorStyles.Top | AnchorStyles.Right,
            TabStop = false,
            AccessibleName = "SyraTor"
        };
        // The PictureBox does not own its Image, so the copied bitmap is freed here.
        logo.Disposed += (_, _) =>
        {
            logo.Image?.Dispose();
        };
        panelHeader.Controls.Add(logo);
    }

    /// <summary>
    /// The five block rows in display order; RestoreInputs maps saved rows onto them by index.
    /// </summary>
    private readonly List<IntervalRow> _rows = [];

    /// <summary>
    /// InitializeAlarm and InitializeTimeCalculator must run after InitializeComponent, because
    /// they change designer tables. Persistence comes last, so the ValueChanged events raised by
    /// ResetForm and by restoring do not schedule a save.
    /// </summary>
    public MainForm()
    {
        InitializeComponent();
        AddSyraTorBranding();
        BuildIntervalMap();
        ConfigureTimePicker(dtpSollArbeitszeit, new TimeSpan(8, 30, 0));
        ConfigureTimePicker(dtpMindestpause, new TimeSpan(0, 30, 0));
        InitializeAlarm();
        InitializeTimeCalculator();
        ResetForm();
        InitializePersistence();
    }

    /// <summary>
    /// Ties each block's checkbox and pickers into an IntervalRow and routes every change to
    /// Recalculate.
    /// </summary>
    private void BuildIntervalMap()
    {
        _rows.Add(new IntervalRow(chk1, dtpKommt1, dtpGeht1));
        _rows.Add(new IntervalRow(chk2, dtpKommt2, dtpGeht2));
        _rows.Add(new IntervalRow(chk3, dtpKommt3, dtpGeht3));
        _rows.Add(new IntervalRow(chk4, dtpKommt4, dtpGeht4));
        _rows.Add(new IntervalRow(chk5, dtpKommt5, dtpGeht5));

        foreach (var row in _rows)
        {
            row.EnabledCheckBox.CheckedChanged += (_, _) => UpdateRowState(row);
            row.StartPicker.ValueChanged += (_, _) => Recalculate();
            row.EndPicker.ValueChanged += (_, _) => Recalculate();
            UpdateRowState(row);
            // The handlers are attached before the default values are set, so setting them already
            // runs Recalculate; ResetForm then overwrites these defaults.
            ConfigureTimePicker(row.StartPicker, new TimeSpan(6, 0, 0));
            ConfigureTimePicker(row.EndPicker, new TimeSpan(11, 30, 0));
        }

        dtpSollArbeitszeit.ValueChanged += (_, _) => Recalculate();
        dtpMindestpause.ValueChanged += (_, _) => Recalculate();
    }

    /// <summary>
    /// Shows hours and minutes only, with spin buttons instead of a calendar. The date part is
    /// today, but Recalculate ignores it through Normalize.
    /// </summary>
    private static void ConfigureTimePicker(DateTimePicker picker, TimeSpan defaultValue)
    {
        picker.Format = DateTimePickerFormat.Custom;
        picker.CustomFormat = "HH:mm";
        picker.ShowUpDown = true;
        picker.Value = DateTime.Today.Add(defaultValue);
    }

    /// <summary>
    /// An unchecked block keeps its times but greys them out, and Recalculate skips it.
    /// </summary>
    private void UpdateRowState(IntervalRow row)
    {
        row.StartPicker.Enabled = row.EnabledCheckBox.Checked;
        row.EndPicker.Enabled = row.EnabledCheckBox.Checked;
        Recalculate();
    }

    private void btnBerechnen_Click(object? sender, EventArgs e)
        => Recalculate();

    private void btnZuruecksetzen_Click(object? sender, EventArgs e)
        => ResetForm();

    /// <summary>
    /// Blocks 1 and 2 are on with 06:00–12:00 and 12:30–14:30, blocks 3 to 5 are off at 00:00, the
    /// target is 08:00 and the minimum break 00:30.
    /// </summary>
    private void ResetForm()
    {
        ResetAlarm();
        chk1.Checked = true;
        chk2.Checked = true;
        chk3.Checked = false;
        chk4.Checked = false;
        chk5.Checked = false;

        dtpKommt1.Value = DateTime.Today.Add(new TimeSpan(6, 0, 0));
        dtpGeht1.Value = DateTime.Today.Add(new TimeSpan(12, 0, 0));
        dtpKommt2.Value = DateTime.Today.Add(new TimeSpan(12, 30, 0));
        dtpGeht2.Value = DateTime.Today.Add(new TimeSpan(14, 30, 0));
        dtpKommt3.Value = DateTime.Today.Add(TimeSpan.Zero);
        dtpGeht3.Value = DateTime.Today.Add(TimeSpan.Zero);
        dtpKommt4.Value = DateTime.Today.Add(TimeSpan.Zero);
        dtpGeht4.Value = DateTime.Today.Add(TimeSpan.Zero);
        dtpKommt5.Value = DateTime.Today.Add(TimeSpan.Zero);
        dtpGeht5.Value = DateTime.Today.Add(TimeSpan.Zero);

        dtpSollArbeitszeit.Value = DateTime.Today.Add(new TimeSpan(8, 0, 0));
        dtpMindestpause.Value = DateTime.Today.Add(new TimeSpan(0, 30, 0));

        foreach (var row in _rows)
        {
            UpdateRowState(row);
        }

        // Called explicitly because an unchanged value raises no ValueChanged event and would
        // leave the results from before the reset.
        Recalculate();
    }

    /// <summary>
    /// Validates the active blocks and fills every result box and the status text. Example:
    /// 06:00–12:00 and 12:30–14:30 with target 08:00 and break 00:30 give a gap of 00:30, a span of
    /// 08:30, worked time 08:00, difference +00:00 and leaving at 14:30.
    /// </summary>
    private void Recalculate()
    {
        try
        {
            // With no active block, ShowStatus reports an error, which clears the exact leaving
            // time and disarms the alarm.
            var activeRows = _rows.Where(r => r.EnabledCheckBox.Checked).ToList();
            if (activeRows.Count == 0)
            {
                ShowStatus("Mindestens einen Zeitraum aktivieren.", true);
                return;
            }

            List<(DateTime Start, DateTime End)> intervals = new();

            foreach (var row in activeRows)
            {
                DateTime start = Normalize(row.StartPicker.Value);
                DateTime end = Normalize(row.EndPicker.Value);

                // An end equal to its start is allowed and adds a block of zero length.
                if (end < start)
                {
                    ShowStatus($"Ein Ende liegt vor dem Start ({row.EnabledCheckBox.Text}).", true);
                    return;
                }

                intervals.Add((start, end));
            }

            // Blocks are sorted by start so gaps are measured between neighbours, whatever rows
            // they were entered in.
            intervals = intervals.OrderBy(i => i.Start).ToList();

            TimeSpan gapTime = TimeSpan.Zero;
            // Touching blocks give a gap of zero, which is allowed; any overlap aborts the
            // calculation.
            for (int i = 1; i < intervals.Count; i++)
            {
                TimeSpan gap = intervals[i].Start - intervals[i - 1].End;
                if (gap < TimeSpan.Zero)
                {
                    ShowStatus("Zeiträume überlappen sich. Das muss sauber getrennt sein.", true);
                    return;
                }
                gapTime += gap;
            }

            // The target and the break are read as times of day, so a picker showing 08:00 stands
            // for a duration of eight hours.
            TimeSpan sollArbeitszeit = Normalize(dtpSollArbeitszeit.Value).TimeOfDay;
            TimeSpan mindestpause = Normalize(dtpMindestpause.Value).TimeOfDay;

            // The break counted is the larger of the real gaps and the minimum, so a 00:15 gap
            // with a 00:30 minimum still deducts 00:30.
            TimeSpan ausgewiesenePause = gapTime >= mindestpause ? gapTime : mindestpause;
            TimeSpan span = intervals.Last().End - intervals.First().Start;
            // Worked time is first start to last end minus that break, floored at zero when the
            // break exceeds the span.
            TimeSpan arbeitszeit = span - ausgewiesenePause;
            if (arbeitszeit < TimeSpan.Zero)
            {
                arbeitszeit = TimeSpan.Zero;
            }

            DateTime earliestStart = intervals.First().Start;

            // Both leaving times start from the earliest block. The first always adds the minimum
            // break; the second adds the larger counted break, so it is later only when real gaps
            // exceed the minimum.
            DateTime feierabend = earliestStart + sollArbeitszeit + mindestpause;
            DateTime genauGehen = earliestStart + sollArbeitszeit + ausgewiesenePause;

            TimeSpan differenz = arbeitszeit - sollArbeitszeit;

            txtArbeitszeit.Text = Format(arbeitszeit);
            txtPause.Text = Format(ausgewiesenePause);
            // The sign is chosen separately and the magnitude formatted from Duration, so a
            // shortfall of 45 minutes shows as -00:45.
            txtDifferenz.Text = (differenz >= TimeSpan.Zero ? "+" : "-") + Format(differenz.Duration());
            txtFeierabend.Text = feierabend.ToString("HH:mm", CultureInfo.InvariantCulture);
            txtGenauGehen.Text = genauGehen.ToString("HH:mm", CultureInfo.InvariantCulture);

            // Break still owed: the counted break minus the real gaps, e.g. 00:30 − 00:15 = 00:15,
            // and zero once the gaps cover the minimum.
            TimeSpan pauseDiff = ausgewiesenePause - gapTime;
            if (pauseDiff < TimeSpan.Zero)
            {
                pauseDiff = TimeSpan.Zero;
            }

            string statusText;
            if (differenz >= TimeSpan.Zero)
            {
                statusText = $"Ziel erreicht. Du bist {Format(differenz)} über Soll.";
            }
            else
            {
                if (pauseDiff > TimeSpan.Zero)
                {
                    statusText = $"Es fehlen noch {Format(differenz.Duration())} Arbeitszeit bis zum Soll. Offene Pflichtpause: {Format(pauseDiff)}.";
                }
                else
                {
                    statusText = $"Es fehlen noch {Format(differenz.Duration())} Arbeitszeit bis zum Soll.";
                }
            }

            ShowStatus(statusText, false);
            // Only a successful calculation reaches this point and re-arms the alarm for the exact
            // leaving time.
            UpdateAlarmTime(genauGehen);
        }
        catch (Exception ex)
        {
            ShowStatus($"Fehler bei der Berechnung: {ex.Message}", true);
        }
    }

    /// <summary>
    /// Puts the time of day on today's date, so picker values compare and subtract correctly
    /// whatever date they carry.
    /// </summary>
    private static DateTime Normalize(DateTime value)
        => DateTime.Today.Add(value.TimeOfDay);

    /// <summary>
    /// Hours use TotalHours, so spans of a day or more show as e.g. 25:10 instead of wrapping.
    /// Callers pass non-negative spans.
    /// </summary>
    private static string Format(TimeSpan value)
        => $"{(int)value.TotalHours:00}:{value.Minutes:00}";

    /// <summary>
    /// Error states also clear the exact leaving time and the alarm, so no alarm stays armed for
    /// invalid inputs.
    /// </summary>
    private void ShowStatus(string text, bool isError)
    {
        lblStatus.Text = text;
        lblStatus.ForeColor = isError ? Color.Firebrick : Color.DarkGreen;

        if (isError)
        {
            txtGenauGehen.Text = "--:--";
            UpdateAlarmTime(null);
        }
    }

    private IContainer? components = null;

    /// <summary>
    /// Disposes designer components; the alarm and save timers are disposed through their own
    /// Disposed handlers.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if (disposing && (components is not null))
        {
            components.Dispose();
        }

        base.Dispose(disposing);
    }

    /// <summary>
    /// Designer-created controls, all assigned in InitializeComponent before the constructor uses
    /// them.
    /// </summary>
    private Panel panelHeader;
    private Label lblTitel;
    private Label lblUntertitel;
    private TableLayoutPanel panelMain;
    private GroupBox groupZeiten;
    private TableLayoutPanel tableZeiten;
    private Label lblHdrBlock;
    private Label lblHdrKommt;
    private Label lblHdrGeht;
    private CheckBox chk1;
    private DateTimePicker dtpKommt1;
    private DateTimePicker dtpGeht1;
    private CheckBox chk2;
    private DateTimePicker dtpKommt2;
    private DateTimePicker dtpGeht2;
    private CheckBox chk3;
    private DateTimePicker dtpKommt3;
    private DateTimePicker dtpGeht3;
    private CheckBox chk4;
    private DateTimePicker dtpKommt4;
    private DateTimePicker dtpGeht4;
    private CheckBox chk5;
    private DateTimePicker dtpKommt5;
    private DateTimePicker dtpGeht5;
    private GroupBox groupVorgaben;
    private TableLayoutPanel tableVorgaben;
    private Label lblSoll;
    private Label lblPause;
    private DateTimePicker dtpSollArbeitszeit;
    private DateTimePicker dtpMindestpause;
    private FlowLayoutPanel flowButtons;
    private Button btnBerechnen;
    private Button btnZuruecksetzen;
    private GroupBox groupErgebnis;
    private TableLayoutPanel tableErgebnis;
    private Label lblArbeitszeit;
    private Label lblIstPause;
    private Label lblDifferenz;
    private Label lblFeierabend;
    private Label lblGenauGehen;
    private TextBox txtArbeitszeit;
    private TextBox txtPause;
    private TextBox txtDifferenz;
    private TextBox txtFeierabend;
    private TextBox txtGenauGehen;
    private Label lblStatus;

    /// <summary>
    /// Builds the static layout: header, block table, target table with buttons, a result table
    /// with five rows, and the status label in the lower left cell, which InitializeTimeCalculator
    /// later replaces.
    /// </summary>
    private void InitializeComponent()
    {
        ComponentResourceManager resources = new ComponentResourceManager(typeof(MainForm));
        panelHeader = new Panel();
        lblTitel = new Label();
        lblUntertitel = new Label();
        panelMain = new TableLayoutPanel();
        groupZeiten = new GroupBox();
        tableZeiten = new TableLayoutPanel();
        lblHdrBlock = new Label();
        lblHdrKommt = new Label();
        lblHdrGeht = new Label();
        chk1 = new CheckBox();
        dtpKommt1 = new DateTimePicker();
        dtpGeht1 = new DateTimePicker();
        chk2 = new CheckBox();
        dtpKommt2 = new DateTimePicker();
        dtpGeht2 = new DateTimePicker();
        chk3 = new CheckBox();
        dtpKommt3 = new DateTimePicker();
        dtpGeht3 = new DateTimePicker();
        chk4 = new CheckBox();
        dtpKommt4 = new DateTimePicker();
        dtpGeht4 = new DateTimePicker();
        chk5 = new CheckBox();
        dtpKommt5 = new DateTimePicker();
        dtpGeht5 = new DateTimePicker();
        groupVorgaben = new GroupBox();
        tableVorgaben = new TableLayoutPanel();
        lblSoll = new Label();
        lblPause = new Label();
        dtpSollArbeitszeit = new DateTimePicker();
        dtpMindestpause = new DateTimePicker();
        flowButtons = new FlowLayoutPanel();
        btnBerechnen = new Button();
        btnZuruecksetzen = new Button();
        groupErgebnis = new GroupBox();
        tableErgebnis = new TableLayoutPanel();
        lblArbeitszeit = new Label();
        lblIstPause = new Label();
        lblDifferenz = new Label();
        lblFeierabend = new Label();
        lblGenauGehen = new Label();
        txtArbeitszeit = new TextBox();
        txtPause = new TextBox();
        txtDifferenz = new TextBox();
        txtFeierabend = new TextBox();
        txtGenauGehen = new TextBox();
        lblStatus = new Label();
        panelHeader.SuspendLayout();
        panelMain.SuspendLayout();
        groupZeiten.SuspendLayout();
        tableZeiten.SuspendLayout();
        groupVorgaben.SuspendLayout();
        tableVorgaben.SuspendLayout();
        flowButtons.SuspendLayout();
        groupErgebnis.SuspendLayout();
        tableErgebnis.SuspendLayout();
        SuspendLayout();
        // 
        // panelHeader
        // 
        panelHeader.BackColor = Color.FromArgb(245, 247, 240);
        panelHeader.Controls.Add(lblTitel);
        panelHeader.Controls.Add(lblUntertitel);
        panelHeader.Dock = DockStyle.Top;
        panelHeader.Location = new Point(0, 0);
        panelHeader.Name = "panelHeader";
        panelHeader.Padding = new Padding(20, 18, 20, 18);
        panelHeader.Size = new Size(884, 96);
        panelHeader.TabIndex = 0;
        // 
        // lblTitel
        // 
        lblTitel.AutoSize = true;
        lblTitel.Font = new Font("Segoe UI Semibold", 18F, FontStyle.Bold);
        lblTitel.ForeColor = Color.FromArgb(39, 44, 44);
        lblTitel.Location = new Point(20, 16);
        lblTitel.Name = "lblTitel";
        lblTitel.Size = new Size(139, 32);
        lblTitel.TabIndex = 0;
        lblTitel.Text = "Zeitrechner";
        // 
        // lblUntertitel
        // 
        lblUntertitel.AutoSize = true;
        lblUntertitel.Font = new Font("Segoe UI", 9.75F);
        lblUntertitel.ForeColor = Color.FromArgb(65, 81, 69);
        lblUntertitel.Location = new Point(22, 54);
        lblUntertitel.Name = "lblUntertitel";
        lblUntertitel.Size = new Size(518, 17);
        lblUntertitel.TabIndex = 1;
        lblUntertitel.Text = "Arbeitsblöcke eingeben, Pause berücksichtigen und den Feierabend sauber ausrechnen.";
        // 
        // panelMain
        // 
        panelMain.ColumnCount = 2;
        panelMain.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 58F));
        panelMain.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 42F));
        panelMain.Controls.Add(groupZeiten, 0, 0);
        panelMain.Controls.Add(groupVorgaben, 1, 0);
        panelMain.Controls.Add(groupErgebnis, 1, 1);
        panelMain.Controls.Add(lblStatus, 0, 1);
        panelMain.Dock = DockStyle.Fill;
        panelMain.Location = new Point(0, 96);
        panelMain.Name = "panelMain";
        panelMain.Padding = new Padding(16);
        panelMain.RowCount = 2;
        panelMain.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
        panelMain.RowStyles.Add(new RowStyle(SizeType.Absolute, 214F));
        panelMain.Size = new Size(884, 545);
        panelMain.TabIndex = 1;
        // 
        // groupZeiten
        // 
        groupZeiten.Controls.Add(tableZeiten);
        groupZeiten.Dock = DockStyle.Fill;
        groupZeiten.Font = new Font("Segoe UI Semibold", 10F, FontStyle.Bold);
        groupZeiten.Location = new Point(19, 19);
        groupZeiten.Name = "groupZeiten";
        groupZeiten.Padding = new Padding(12);
        groupZeiten.Size = new Size(488, 327);
        groupZeiten.TabIndex = 0;
        groupZeiten.TabStop = false;
        groupZeiten.Text = "Arbeitsblöcke";
        // 
        // tableZeiten
        // 
        tableZeiten.ColumnCount = 3;
        tableZeiten.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 34F));
        tableZeiten.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 33F));
        tableZeiten.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 33F));
        tableZeiten.Controls.Add(lblHdrBlock, 0, 0);
        tableZeiten.Controls.Add(lblHdrKommt, 1, 0);
        tableZeiten.Controls.Add(lblHdrGeht, 2, 0);
        tableZeiten.Controls.Add(chk1, 0, 1);
        tableZeiten.Controls.Add(dtpKommt1, 1, 1);
        tableZeiten.Controls.Add(dtpGeht1, 2, 1);
        tableZeiten.Controls.Add(chk2, 0, 2);
        tableZeiten.Controls.Add(dtpKommt2, 1, 2);
        tableZeiten.Controls.Add(dtpGeht2, 2, 2);
        tableZeiten.Controls.Add(chk3, 0, 3);
        tableZeiten.Controls.Add(dtpKommt3, 1, 3);
        tableZeiten.Controls.Add(dtpGeht3, 2, 3);
        tableZeiten.Controls.Add(chk4, 0, 4);
        tableZeiten.Controls.Add(dtpKommt4, 1, 4);
        tableZeiten.Controls.Add(dtpGeht4, 2, 4);
        tableZeiten.Controls.Add(chk5, 0, 5);
        tableZeiten.Controls.Add(dtpKommt5, 1, 5);
        tableZeiten.Controls.Add(dtpGeht5, 2, 5);
        tableZeiten.Dock = DockStyle.Fill;
        tableZeiten.Location = new Point(12, 30);
        tableZeiten.Name = "tableZeiten";
        tableZeiten.RowCount = 7;
        tableZeiten.RowStyles.Add(new RowStyle(SizeType.Absolute, 34F));
        tableZeiten.RowStyles.Add(new RowStyle(SizeType.Absolute, 42F));
        tableZeiten.RowStyles.Add(new RowStyle(SizeType.Absolute, 42F));
        tableZeiten.RowStyles.Add(new RowStyle(SizeType.Absolute, 42F));
        tableZeiten.RowStyles.Add(new RowStyle(SizeType.Absolute, 42F));
        tableZeiten.RowStyles.Add(new RowStyle(SizeType.Absolute, 42F));
        tableZeiten.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
        tableZeiten.Size = new Size(464, 285);
        tableZeiten.TabIndex = 0;
        // 
        // lblHdrBlock
        // 
        lblHdrBlock.AutoSize = true;
        lblHdrBlock.Dock = DockStyle.Fill;
        lblHdrBlock.Font = new Font("Segoe UI", 9F, FontStyle.Bold);
        lblHdrBlock.Location = new Point(3, 0);
        lblHdrBlock.Name = "lblHdrBlock";
        lblHdrBlock.Size = new Size(151, 34);
        lblHdrBlock.TabIndex = 0;
        lblHdrBlock.Text = "Block";
        lblHdrBlock.TextAlign = ContentAlignment.MiddleLeft;
        // 
        // lblHdrKommt
        // 
        lblHdrKommt.AutoSize = true;
        lblHdrKommt.Dock = DockStyle.Fill;
        lblHdrKommt.Font = new Font("Segoe UI", 9F, FontStyle.Bold);
        lblHdrKommt.Location = new Point(160, 0);
        lblHdrKommt.Name = "lblHdrKommt";
        lblHdrKommt.Size = new Size(147, 34);
        lblHdrKommt.TabIndex = 1;
        lblHdrKommt.Text = "Kommt";
        lblHdrKommt.TextAlign = ContentAlignment.MiddleLeft;
        // 
        // lblHdrGeht
        // 
        lblHdrGeht.AutoSize = true;
        lblHdrGeht.Dock = DockStyle.Fill;
        lblHdrGeht.Font = new Font("Segoe UI", 9F, FontStyle.Bold);
        lblHdrGeht.Location = new Point(313, 0);
        lblHdrGeht.Name = "lblHdrGeht";
        lblHdrGeht.Size = new Size(148, 34);
        lblHdrGeht.TabIndex = 2;
        lblHdrGeht.Text = "Geht";
        lblHdrGeht.TextAlign = ContentAlignment.MiddleLeft;
        // 
        // chk1
        // 
        chk1.Location = new Point(3, 37);
        chk1.Name = "chk1";
        chk1.Size = new Size(104, 24);
        chk1.TabIndex = 3;
        chk1.Text = "Block 1";
        ConfigureCheckbox(chk1, 1);
        // 
        // dtpKommt1
        // 
        dtpKommt1.Location = new Point(160, 37);
        dtpKommt1.Name = "dtpKommt1";
        dtpKommt1.Size = new Size(147, 25);
        dtpKommt1.TabIndex = 4;
        ConfigurePicker(dtpKommt1, 1, 1);
        // 
        // dtpGeht1
        // 
        dtpGeht1.Location = new Point(313, 37);
        dtpGeht1.Name = "dtpGeht1";
        dtpGeht1.Size = new Size(148, 25);
        dtpGeht1.TabIndex = 5;
        ConfigurePicker(dtpGeht1, 2, 1);
        // 
        // chk2
        // 
        chk2.Location = new Point(3, 79);
        chk2.Name = "chk2";
        chk2.Size = new Size(104, 24);
        chk2.TabIndex = 6;
        chk2.Text = "Block 2";
        ConfigureCheckbox(chk2, 2);
        // 
        // dtpKommt2
        // 
        dtpKommt2.Location = new Point(160, 79);
        dtpKommt2.Name = "dtpKommt2";
        dtpKommt2.Size = new Size(147, 25);
        dtpKommt2.TabIndex = 7;
        ConfigurePicker(dtpKommt2, 1, 2);
        // 
        // dtpGeht2
        // 
        dtpGeht2.Location = new Point(313, 79);
        dtpGeht2.Name = "dtpGeht2";
        dtpGeht2.Size = new Size(148, 25);
        dtpGeht2.TabIndex = 8;
        ConfigurePicker(dtpGeht2, 2, 2);
        // 
        // chk3
        // 
        chk3.Location = new Point(3, 121);
        chk3.Name = "chk3";
        chk3.Size = new Size(104, 24);
        chk3.TabIndex = 9;
        chk3.Text = "Block 3";
        ConfigureCheckbox(chk3, 3);
        // 
        // dtpKommt3
        // 
        dtpKommt3.Location = new Point(160, 121);
        dtpKommt3.Name = "dtpKommt3";
        dtpKommt3.Size = new Size(147, 25);
        dtpKommt3.TabIndex = 10;
        ConfigurePicker(dtpKommt3, 1, 3);
        // 
        // dtpGeht3
        // 
        dtpGeht3.Location = new Point(313, 121);
        dtpGeht3.Name = "dtpGeht3";
        dtpGeht3.Size = new Size(148, 25);
        dtpGeht3.TabIndex = 11;
        ConfigurePicker(dtpGeht3, 2, 3);
        // 
        // chk4
        // 
        chk4.Location = new Point(3, 163);
        chk4.Name = "chk4";
        chk4.Size = new Size(104, 24);
        chk4.TabIndex = 12;
        chk4.Text = "Block 4";
        ConfigureCheckbox(chk4, 4);
        // 
        // dtpKommt4
        // 
        dtpKommt4.Location = new Point(160, 163);
        dtpKommt4.Name = "dtpKommt4";
        dtpKommt4.Size = new Size(147, 25);
        dtpKommt4.TabIndex = 13;
        ConfigurePicker(dtpKommt4, 1, 4);
        // 
        // dtpGeht4
        // 
        dtpGeht4.Location = new Point(313, 163);
        dtpGeht4.Name = "dtpGeht4";
        dtpGeht4.Size = new Size(148, 25);
        dtpGeht4.TabIndex = 14;
        ConfigurePicker(dtpGeht4, 2, 4);
        // 
        // chk5
        // 
        chk5.Location = new Point(3, 205);
        chk5.Name = "chk5";
        chk5.Size = new Size(104, 24);
        chk5.TabIndex = 15;
        chk5.Text = "Block 5";
        ConfigureCheckbox(chk5, 5);
        // 
        // dtpKommt5
        // 
        dtpKommt5.Location = new Point(160, 205);
        dtpKommt5.Name = "dtpKommt5";
        dtpKommt5.Size = new Size(147, 25);
        dtpKommt5.TabIndex = 16;
        ConfigurePicker(dtpKommt5, 1, 5);
        // 
        // dtpGeht5
        // 
        dtpGeht5.Location = new Point(313, 205);
        dtpGeht5.Name = "dtpGeht5";
        dtpGeht5.Size = new Size(148, 25);
        dtpGeht5.TabIndex = 17;
        ConfigurePicker(dtpGeht5, 2, 5);
        // 
        // groupVorgaben
        // 
        groupVorgaben.Controls.Add(tableVorgaben);
        groupVorgaben.Controls.Add(flowButtons);
        groupVorgaben.Dock = DockStyle.Fill;
        groupVorgaben.Font = new Font("Segoe UI Semibold", 10F, FontStyle.Bold);
        groupVorgaben.Location = new Point(513, 19);
        groupVorgaben.Name = "groupVorgaben";
        groupVorgaben.Padding = new Padding(12);
        groupVorgaben.Size = new Size(352, 327);
        groupVorgaben.TabIndex = 1;
        groupVorgaben.TabStop = false;
        groupVorgaben.Text = "Vorgaben";
        // 
        // tableVorgaben
        // 
        tableVorgaben.ColumnCount = 2;
        tableVorgaben.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 54F));
        tableVorgaben.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 46F));
        tableVorgaben.Controls.Add(lblSoll, 0, 0);
        tableVorgaben.Controls.Add(lblPause, 0, 1);
        tableVorgaben.Controls.Add(dtpSollArbeitszeit, 1, 0);
        tableVorgaben.Controls.Add(dtpMindestpause, 1, 1);
        tableVorgaben.Dock = DockStyle.Top;
        tableVorgaben.Location = new Point(12, 30);
        tableVorgaben.Name = "tableVorgaben";
        tableVorgaben.RowCount = 2;
        tableVorgaben.RowStyles.Add(new RowStyle(SizeType.Absolute, 44F));
        tableVorgaben.RowStyles.Add(new RowStyle(SizeType.Absolute, 44F));
        tableVorgaben.Size = new Size(328, 88);
        tableVorgaben.TabIndex = 0;
        // 
        // lblSoll
        // 
        lblSoll.AutoSize = true;
        lblSoll.Dock = DockStyle.Fill;
        lblSoll.Font = new Font("Segoe UI", 9.5F);
        lblSoll.Location = new Point(3, 0);
        lblSoll.Name = "lblSoll";
        lblSoll.Size = new Size(171, 44);
        lblSoll.TabIndex = 0;
        lblSoll.Text = "Soll-Arbeitszeit";
        lblSoll.TextAlign = ContentAlignment.MiddleLeft;
        // 
        // lblPause
        // 
        lblPause.AutoSize = true;
        lblPause.Dock = DockStyle.Fill;
        lblPause.Font = new Font("Segoe UI", 9.5F);
        lblPause.Location = new Point(3, 44);
        lblPause.Name = "lblPause";
        lblPause.Size = new Size(171, 44);
        lblPause.TabIndex = 1;
        lblPause.Text = "Mindestpause";
        lblPause.TextAlign = ContentAlignment.MiddleLeft;
        // 
        // dtpSollArbeitszeit
        // 
        dtpSollArbeitszeit.Location = new Point(180, 3);
        dtpSollArbeitszeit.Name = "dtpSollArbeitszeit";
        dtpSollArbeitszeit.Size = new Size(145, 25);
        dtpSollArbeitszeit.TabIndex = 2;
        ConfigureCompactPicker(dtpSollArbeitszeit);
        // 
        // dtpMindestpause
        // 
        dtpMindestpause.Location = new Point(180, 47);
        dtpMindestpause.Name = "dtpMindestpause";
        dtpMindestpause.Size = new Size(145, 25);
        dtpMindestpause.TabIndex = 3;
        ConfigureCompactPicker(dtpMindestpause);
        // 
        // flowButtons
        // 
        flowButtons.Controls.Add(btnBerechnen);
        flowButtons.Controls.Add(btnZuruecksetzen);
        flowButtons.Dock = DockStyle.Bottom;
        flowButtons.Location = new Point(12, 267);
        flowButtons.Name = "flowButtons";
        flowButtons.Size = new Size(328, 48);
        flowButtons.TabIndex = 1;
        // 
        // btnBerechnen
        // 
        btnBerechnen.BackColor = Color.FromArgb(46, 119, 68);
        btnBerechnen.FlatStyle = FlatStyle.Flat;
        btnBerechnen.ForeColor = Color.White;
        btnBerechnen.Location = new Point(3, 3);
        btnBerechnen.Name = "btnBerechnen";
        btnBerechnen.Size = new Size(148, 36);
        btnBerechnen.TabIndex = 0;
        btnBerechnen.Text = "Berechnen";
        btnBerechnen.UseVisualStyleBackColor = false;
        btnBerechnen.Click += btnBerechnen_Click;
        // 
        // btnZuruecksetzen
        // 
        btnZuruecksetzen.Location = new Point(157, 3);
        btnZuruecksetzen.Name = "btnZuruecksetzen";
        btnZuruecksetzen.Size = new Size(148, 36);
        btnZuruecksetzen.TabIndex = 1;
        btnZuruecksetzen.Text = "Zurücksetzen";
        btnZuruecksetzen.UseVisualStyleBackColor = true;
        btnZuruecksetzen.Click += btnZuruecksetzen_Click;
        // 
        // groupErgebnis
        // 
        groupErgebnis.Controls.Add(tableErgebnis);
        groupErgebnis.Dock = DockStyle.Fill;
        groupErgebnis.Font = new Font("Segoe UI Semibold", 10F, FontStyle.Bold);
        groupErgebnis.Location = new Point(513, 352);
        groupErgebnis.Name = "groupErgebnis";
        groupErgebnis.Padding = new Padding(12);
        groupErgebnis.Size = new Size(352, 174);
        groupErgebnis.TabIndex = 2;
        groupErgebnis.TabStop = false;
        groupErgebnis.Text = "Ergebnis";
        // 
        // tableErgebnis
        // 
        tableErgebnis.ColumnCount = 2;
        tableErgebnis.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 54F));
        tableErgebnis.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 46F));
        tableErgebnis.Controls.Add(lblArbeitszeit, 0, 0);
        tableErgebnis.Controls.Add(lblIstPause, 0, 1);
        tableErgebnis.Controls.Add(lblDifferenz, 0, 2);
        tableErgebnis.Controls.Add(lblFeierabend, 0, 3);
        tableErgebnis.Controls.Add(lblGenauGehen, 0, 4);
        tableErgebnis.Controls.Add(txtArbeitszeit, 1, 0);
        tableErgebnis.Controls.Add(txtPause, 1, 1);
        tableErgebnis.Controls.Add(txtDifferenz, 1, 2);
        tableErgebnis.Controls.Add(txtFeierabend, 1, 3);
        tableErgebnis.Controls.Add(txtGenauGehen, 1, 4);
        tableErgebnis.Dock = DockStyle.Fill;
        tableErgebnis.Location = new Point(12, 30);
        tableErgebnis.Name = "tableErgebnis";
        tableErgebnis.RowCount = 5;
        tableErgebnis.RowStyles.Add(new RowStyle(SizeType.Absolute, 24F));
        tableErgebnis.RowStyles.Add(new RowStyle(SizeType.Absolute, 24F));
        tableErgebnis.RowStyles.Add(new RowStyle(SizeType.Absolute, 24F));
        tableErgebnis.RowStyles.Add(new RowStyle(SizeType.Absolute, 24F));
        tableErgebnis.RowStyles.Add(new RowStyle(SizeType.Absolute, 30F));
        tableErgebnis.Size = new Size(328, 132);
        tableErgebnis.TabIndex = 0;
        // 
        // lblArbeitszeit
        // 
        lblArbeitszeit.Location = new Point(3, 0);
        lblArbeitszeit.Name = "lblArbeitszeit";
        lblArbeitszeit.Size = new Size(100, 23);
        lblArbeitszeit.TabIndex = 0;
        ConfigureResultLabel(lblArbeitszeit, "Arbeitszeit", 0);
        // 
        // lblIstPause
        // 
        lblIstPause.Location = new Point(3, 24);
        lblIstPause.Name = "lblIstPause";
        lblIstPause.Size = new Size(100, 23);
        lblIstPause.TabIndex = 1;
        ConfigureResultLabel(lblIstPause, "Ist-Pause", 1);
        // 
        // lblDifferenz
        // 
        lblDifferenz.Location = new Point(3, 48);
        lblDifferenz.Name = "lblDifferenz";
        lblDifferenz.Size = new Size(100, 23);
        lblDifferenz.TabIndex = 2;
        ConfigureResultLabel(lblDifferenz, "Differenz", 2);
        // 
        // lblFeierabend
        // 
        lblFeierabend.Location = new Point(3, 72);
        lblFeierabend.Name = "lblFeierabend";
        lblFeierabend.Size = new Size(100, 23);
        lblFeierabend.TabIndex = 3;
        ConfigureResultLabel(lblFeierabend, "Feierabend", 3);
        // 
        // lblGenauGehen
        // 
        lblGenauGehen.Location = new Point(3, 96);
        lblGenauGehen.Name = "lblGenauGehen";
        lblGenauGehen.Size = new Size(100, 23);
        lblGenauGehen.TabIndex = 4;
        ConfigureResultLabel(lblGenauGehen, "Genau gehen", 4);
        // 
        // txtArbeitszeit
        // 
        txtArbeitszeit.Location = new Point(180, 3);
        txtArbeitszeit.Name = "txtArbeitszeit";
        txtArbeitszeit.Size = new Size(100, 25);
        txtArbeitszeit.TabIndex = 5;
        ConfigureResultBox(txtArbeitszeit, 0);
        // 
        // txtPause
        // 
        txtPause.Location = new Point(180, 27);
        txtPause.Name = "txtPause";
        txtPause.Size = new Size(100, 25);
        txtPause.TabIndex = 6;
        ConfigureResultBox(txtPause, 1);
        // 
        // txtDifferenz
        // 
        txtDifferenz.Location = new Point(180, 51);
        txtDifferenz.Name = "txtDifferenz";
        txtDifferenz.Size = new Size(100, 25);
        txtDifferenz.TabIndex = 7;
        ConfigureResultBox(txtDifferenz, 2);
        // 
        // txtFeierabend
        // 
        txtFeierabend.Location = new Point(180, 75);
        txtFeierabend.Name = "txtFeierabend";
        txtFeierabend.Size = new Size(100, 25);
        txtFeierabend.TabIndex = 8;
        ConfigureResultBox(txtFeierabend, 3);
        // 
        // txtGenauGehen
        // 
        txtGenauGehen.Location = new Point(180, 99);
        txtGenauGehen.Name = "txtGenauGehen";
        txtGenauGehen.Size = new Size(100, 25);
        txtGenauGehen.TabIndex = 9;
        ConfigureResultHighlightBox(txtGenauGehen, 4);
        // 
        // lblStatus
        // 
        lblStatus.AutoSize = true;
        lblStatus.Dock = DockStyle.Fill;
        lblStatus.Font = new Font("Segoe UI", 10F);
        lblStatus.Location = new Point(19, 349);
        lblStatus.Name = "lblStatus";
        lblStatus.Padding = new Padding(4, 10, 4, 0);
        lblStatus.Size = new Size(488, 180);
        lblStatus.TabIndex = 3;
        lblStatus.Text = "Status";
        // 
        // MainForm
        // 
        AutoScaleDimensions = new SizeF(7F, 15F);
        AutoScaleMode = AutoScaleMode.Font;
        BackColor = Color.FromArgb(245, 247, 250);
        ClientSize = new Size(884, 641);
        Controls.Add(panelMain);
        Controls.Add(panelHeader);
        Icon = (Icon)resources.GetObject("$this.Icon")!;
        MinimumSize = new Size(900, 680);
        Name = "MainForm";
        StartPosition = FormStartPosition.CenterScreen;
        Text = "SyraTor Zeitrechner";
        panelHeader.ResumeLayout(false);
        panelHeader.PerformLayout();
        panelMain.ResumeLayout(false);
        panelMain.PerformLayout();
        groupZeiten.ResumeLayout(false);
        tableZeiten.ResumeLayout(false);
        tableZeiten.PerformLayout();
        groupVorgaben.ResumeLayout(false);
        tableVorgaben.ResumeLayout(false);
        tableVorgaben.PerformLayout();
        flowButtons.ResumeLayout(false);
        groupErgebnis.ResumeLayout(false);
        tableErgebnis.ResumeLayout(false);
        tableErgebnis.PerformLayout();
        ResumeLayout(false);
    }

    private void ConfigureCheckbox(CheckBox checkbox, int row)
    {
        checkbox.AutoSize = true;
        checkbox.Dock = DockStyle.Fill;
        checkbox.Font = new Font("Segoe UI", 9.5F, FontStyle.Regular, GraphicsUnit.Point);
        checkbox.Margin = new Padding(3, 10, 3, 3);
        checkbox.Name = $"chk{row}";
        checkbox.TextAlign = ContentAlignment.MiddleLeft;
        checkbox.UseVisualStyleBackColor = true;
    }

    private void ConfigurePicker(DateTimePicker picker, int col, int row)
    {
        picker.Dock = DockStyle.Fill;
        picker.Margin = new Padding(3, 7, 3, 7);
        tableZeiten.SetColumn(picker, col);
        tableZeiten.SetRow(picker, row);
    }

    private void ConfigureCompactPicker(DateTimePicker picker)
    {
        picker.Dock = DockStyle.Fill;
        picker.Margin = new Padding(3, 8, 3, 8);
    }

    private void ConfigureResultLabel(Label label, string text, int row)
    {
        label.AutoSize = true;
        label.Dock = DockStyle.Fill;
        label.Font = new Font("Segoe UI", 9.5F, FontStyle.Regular, GraphicsUnit.Point);
        label.Text = text;
        label.TextAlign = ContentAlignment.MiddleLeft;
        tableErgebnis.SetRow(label, row);
    }

    private void ConfigureResultBox(TextBox textBox, int row)
    {
        textBox.BorderStyle = BorderStyle.FixedSingle;
        textBox.Dock = DockStyle.Fill;
        textBox.Font = new Font("Consolas", 10F, FontStyle.Regular, GraphicsUnit.Point);
        textBox.ReadOnly = true;
        textBox.TextAlign = HorizontalAlignment.Center;
        tableErgebnis.SetRow(textBox, row);
        tableErgebnis.SetColumn(textBox, 1);
    }

    /// <summary>
    /// Applies the normal result-box setup first and then overrides its colours and font.
    /// </summary>
    private void ConfigureResultHighlightBox(TextBox textBox, int row)
    {
        ConfigureResultBox(textBox, row);
        textBox.BackColor = Color.FromArgb(236, 244, 255);
        textBox.Font = new Font("Segoe UI Semibold", 11F, FontStyle.Bold, GraphicsUnit.Point);
        textBox.ForeColor = Color.FromArgb(36, 54, 76);
    }

    /// <summary>
    /// Per-user file under the local application data folder; its directory is created when saving.
    /// </summary>
    private static string SettingsPath =>
        Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            "SyraTor", "Zeitrechner", "settings.json");

    /// <summary>
    /// Debounce timer that restarts on every edit, so a save happens one second after the last
    /// change.
    /// </summary>
    private Timer? _saveTimer;
    /// <summary>
    /// Set by each edit and cleared only after a successful write, so a failed save is retried on
    /// the next tick or on closing.
    /// </summary>
    private bool _savePending;

    /// <summary>
    /// Restores first and only then subscribes the save handlers, so values loaded from disk are
    /// not written straight back.
    /// </summary>
    private void InitializePersistence()
    {
        RestoreInputs();
        _saveTimer = new Timer { Interval = 1000 };
        _saveTimer.Tick += (_, _) => SaveInputs();
        foreach (var row in _rows)
        {
            row.EnabledCheckBox.CheckedChanged += (_, _) => ScheduleSave();
            row.StartPicker.ValueChanged += (_, _) => ScheduleSave();
            row.EndPicker.ValueChanged += (_, _) => ScheduleSave();
        }
        dtpSollArbeitszeit.ValueChanged += (_, _) => ScheduleSave();
        dtpMindestpause.ValueChanged += (_, _) => ScheduleSave();
        // A close cancelled by another handler does not save; otherwise pending edits are written
        // at once without waiting for the timer.
        FormClosing += (_, e) =>
        {
            if (!e.Cancel) SaveInputs();
        };
        Disposed += (_, _) => _saveTimer?.Dispose();
    }

    /// <summary>
    /// Accepts a minute of the day, 0 to 1439, i.e. 00:00 to 23:59.
    /// </summary>
    private static bool ValidMinutes(int value) => value is >= 0 and < 1440;

    /// <summary>
    /// Converts a picker to minutes after midnight, dropping seconds; 08:30 gives 510.
    /// </summary>
    private static int Minutes(DateTimePicker picker) => picker.Value.Hour * 60 + picker.Value.Minute;

    private static void SetMinutes(DateTimePicker picker, int value)
        => picker.Value = DateTime.Today.AddMinutes(value);

    /// <summary>
    /// Loads saved inputs. Missing, unreadable or malformed files keep the defaults set by
    /// ResetForm, and any failed check rejects the whole file.
    /// </summary>
    private void RestoreInputs()
    {
        try
        {
            if (!File.Exists(SettingsPath)) return;
            var data = JsonSerializer.Deserialize<SavedInputs>(File.ReadAllText(SettingsPath));
            // Requires format version 1, exactly one saved row per block, no null rows and every
            // minute value within a day; a null result or null row array also fails this pattern.
            if (data is not { Version: 1, Rows.Length: var rowCount } ||
                rowCount != _rows.Count ||
                !ValidMinutes(data.TargetMinutes) || !ValidMinutes(data.PauseMinutes) ||
                data.Rows.Any(r => r is null || !ValidMinutes(r.StartMinutes) || !ValidMinutes(r.EndMinutes))) return;
            SetMinutes(dtpSollArbeitszeit, data.TargetMinutes);
            SetMinutes(dtpMindestpause, data.PauseMinutes);
            for (int i = 0; i < _rows.Count; i++)
            {
                var row = _rows[i];
                var saved = data.Rows[i];
                SetMinutes(row.StartPicker, saved.StartMinutes);
                SetMinutes(row.EndPicker, saved.EndMinutes);
                // The checkbox is set after the times; its CheckedChanged handler then updates the
                // pickers' enabled state.
                row.EnabledCheckBox.Checked = saved.Enabled;
            }
            // Recalculate runs again because a checkbox or picker already holding the restored
            // value raises no event.
            Recalculate();
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or JsonException or System.Security.SecurityException)
        {
            Debug.WriteLine($"Zeitrechner: Einstellungen nicht geladen: {ex.Message}");
        }
    }

    /// <summary>
    /// Marks a save as due and restarts the one-second timer.
    /// </summary>
    private void ScheduleSave()
    {
        _savePending = true;
        _saveTimer?.Stop();
        _saveTimer?.Start();
    }

    /// <summary>
    /// Called by the timer tick and on closing; it does nothing unless an edit is pending.
    /// </summary>
    private void SaveInputs()
    {
        _saveTimer?.Stop();
        if (!_savePending) return;
        try
        {
            var inputs = new SavedInputs
            {
                SavedAt = DateTime.Now,
                TargetMinutes = Minutes(dtpSollArbeitszeit),
                PauseMinutes = Minutes(dtpMindestpause),
                Rows = _rows.Select(row => new SavedRow
                {
                    Enabled = row.EnabledCheckBox.Checked,
                    StartMinutes = Minutes(row.StartPicker),
                    EndMinutes = Minutes(row.EndPicker)
                }).ToArray()
            };
            var target = SettingsPath;
            Directory.CreateDirectory(Path.GetDirectoryName(target)!);
            // Writes to a uniquely named temporary file first, so an interrupted write cannot
            // leave a half-written settings file.
            var temporary = $"{target}.{Guid.NewGuid():N}.tmp";
            try
            {
                File.WriteAllText(temporary, JsonSerializer.Serialize(inputs));
                // Replaces an existing settings file in one step, or moves the temporary file into
                // place when there is none yet.
                if (File.Exists(target)) File.Replace(temporary, target, null);
                else File.Move(temporary, target);
                _savePending = false;
            }
            finally
            {
                // Removes the temporary file if the write or move failed; after a successful move
                // it no longer exists.
                if (File.Exists(temporary)) File.Delete(temporary);
            }
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or System.Security.SecurityException)
        {
            Debug.WriteLine($"Zeitrechner: Einstellungen nicht gespeichert: {ex.Message}");
        }
    }

    /// <summary>
    /// JSON shape of the settings file; Version is checked on load and the save time is only
    /// written.
    /// </summary>
    private sealed class SavedInputs
    {
        public int Version { get; set; } = 1;
        public DateTime SavedAt { get; set; }
        public int TargetMinutes { get; set; }
        public int PauseMinutes { get; set; }
        public SavedRow[] Rows { get; set; } = Array.Empty<SavedRow>();
    }

    private sealed class SavedRow
    {
        public bool Enabled { get; set; }
        public int StartMinutes { get; set; }
        public int EndMinutes { get; set; }
    }

    /// <summary>
    /// Groups one block's checkbox with its start and end pickers.
    /// </summary>
    private sealed class IntervalRow(CheckBox enabledCheckBox, DateTimePicker startPicker, DateTimePicker endPicker)
    {
        public CheckBox EnabledCheckBox { get; } = enabledCheckBox;
        public DateTimePicker StartPicker { get; } = startPicker;
        public DateTimePicker EndPicker { get; } = endPicker;
    }

    /// <summary>
    /// Adds a calculator that adds or subtracts a duration to a clock time and puts it above the
    /// status text in the lower left cell.
    /// </summary>
    private void InitializeTimeCalculator()
    {
        var timeCalculatorGroup = new GroupBox
        {
            Text = "Zeitrechnung",
            Dock = DockStyle.Fill,
            Font = groupZeiten.Font,
            Padding = new Padding(12)
        };

        var calculatorTable = new TableLayoutPanel
        {
            Dock = DockStyle.Fill,
            ColumnCount = 5,
            RowCount = 2,
            Font = new Font("Segoe UI", 9F)
        };
        foreach (float width in new[] { 22F, 12F, 22F, 22F, 22F })
            calculatorTable.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, width));
        calculatorTable.RowStyles.Add(new RowStyle(SizeType.Absolute, 26F));
        calculatorTable.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));

        string[] headers = ["Uhrzeit", "+ / -", "Stunden", "Minuten", "Ergebnis"];
        for (int i = 0; i < headers.Length; i++)
            calculatorTable.Controls.Add(new Label
            {
                Text = headers[i], Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleLeft, AutoSize = true
            }, i, 0);

        var start = new DateTimePicker { Dock = DockStyle.Top, AccessibleName = "Ausgangsuhrzeit" };
        ConfigureTimePicker(start, TimeSpan.Zero);
        var operation = new ComboBox { Dock = DockStyle.Top, DropDownStyle = ComboBoxStyle.DropDownList, AccessibleName = "Rechenoperation" };
        operation.Items.AddRange(new object[] { "+", "-" });
        // Subtraction is preselected.
        operation.SelectedIndex = 1;
        var hours = new NumericUpDown { Dock = DockStyle.Top, Maximum = 9999, AccessibleName = "Stunden" };
        var minutes = new NumericUpDown { Dock = DockStyle.Top, Maximum = 59, AccessibleName = "Minuten" };
        var result = new TextBox { Dock = DockStyle.Top, ReadOnly = true, TextAlign = HorizontalAlignment.Center, AccessibleName = "Ergebnis der Zeitrechnung", BackColor = Color.FromArgb(235, 243, 255) };

        void Calculate()
        {
            int duration = (int)hours.Value * 60 + (int)minutes.Value;
            int startMinutes = start.Value.Hour * 60 + start.Value.Minute;
            // Adding 1440 after the first modulo makes negative results wrap into the day: 01:00
            // minus 2 hours gives (60 − 120) % 1440 = −60, then (−60 + 1440) % 1440 = 1380, shown
            // as 23:00.
            int resultMinutes = ((startMinutes + (operation.SelectedIndex == 0 ? duration : -duration)) % 1440 + 1440) % 1440;
            result.Text = $"{resultMinutes / 60:00}:{resultMinutes % 60:00}";
        }

        start.ValueChanged += (_, _) => Calculate();
        operation.SelectedIndexChanged += (_, _) => Calculate();
        hours.ValueChanged += (_, _) => Calculate();
        minutes.ValueChanged += (_, _) => Calculate();
        calculatorTable.Controls.Add(start, 0, 1);
        calculatorTable.Controls.Add(operation, 1, 1);
        calculatorTable.Controls.Add(hours, 2, 1);
        calculatorTable.Controls.Add(minutes, 3, 1);
        calculatorTable.Controls.Add(result, 4, 1);
        timeCalculatorGroup.Controls.Add(calculatorTable);

        var bottomArea = new TableLayoutPanel
        {
            Dock = DockStyle.Fill,
            ColumnCount = 1,
            RowCount = 2,
            Margin = Padding.Empty
        };
        bottomArea.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
        bottomArea.RowStyles.Add(new RowStyle(SizeType.Absolute, 116F));
        bottomArea.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
        // The status label is removed first so the cell is free, then placed in the new area's
        // second row, which fills the space below the calculator.
        panelMain.Controls.Remove(lblStatus);
        bottomArea.Controls.Add(timeCalculatorGroup, 0, 0);
        bottomArea.Controls.Add(lblStatus, 0, 1);
        panelMain.Controls.Add(bottomArea, 0, 1);

        // Fills the result box once, since no ValueChanged event has fired yet.
        Calculate();
    }
}
