/*
 * Draws a frequency-response graph and lets the user drag its handles. Pages fill it through
 * PeqCount, setEq, setHlp and SetOtherHlp, and each of these calls Invalidate. Draw maps frequency
 * and gain to pixels with GetOffsetX and OffsetY, and it samples Response along the plot width.
 * The touch handlers share _pickType and _pickIndex: onDown picks a handle, onMove rewrites that
 * handle's Fc or gain and raises ValueChanged, and onUp ends the drag or raises ClickedCallback.
 * InitiCallback fires once, at the first non-zero size, so pages can fill the control from it.
 */
#nullable disable
namespace BradeNor;
/// <summary>
/// Response-curve control: a log frequency axis (CurveHead.CurveDotStart..CurveDotEnd) and a
/// +/-GainRange dB axis inside the Table margins, the summed curve of MainPeqList and MainHLpList,
/// other channels' crossovers from HLpList, and draggable band and crossover handles.
/// </summary>
public class EqList : Filter.TouchGraphicsView, IDrawable
{
    /// <summary>
    /// GainRange is the half-span of the dB axis, so the plot shows -20..+20 dB. GainLimit caps a
    /// dragged band at ±15 dB. PickRadius is a per-axis distance in the same units as the touch
    /// points.
    /// </summary>
    public const float GainRange = 20, GainLimit = 15, PickRadius = 40;
    /// <summary>
    /// These are the vertical grid lines. Labels from 1000 up are shown in thousands, so 10000
    /// prints as "10k".
    /// </summary>
    static readonly double[] GridFreqs = { 20, 50, 100, 200, 500, 1000, 2000, 5000, 10000, 20000 };
    /// <summary>
    /// _pickType is -1 when nothing is held, 0 for a band, 1 for the high-pass handle and 2 for the
    /// low-pass handle. _pickIndex is the index inside MainPeqList or MainHLpList.
    /// </summary>
    int _peqCount, _pickType = -1, _pickIndex;
    /// <summary>
    /// Set on the first real size so that InitiCallback is raised only once.
    /// </summary>
    bool _inited;

    /// <summary>
    /// Only compared with 0 here: a value of 0 hides the main crossover handles and stops them
    /// being picked.
    /// </summary>
    public int HlpCount { get; set; } = 2;
    public int OprateType { get; set; }
    /// <summary>
    /// Diameter of a handle circle; the default 28 gives a radius of 14.
    /// </summary>
    public float EqWidth { get; set; } = 28;
    public Color HpBtnColor { get; set; } = Colors.WhiteSmoke;
    /// <summary>
    /// Only drawing reads this. onDown still picks bands while their handles are hidden.
    /// </summary>
    public bool IsDrawItem { get; set; } = true;
    /// <summary>
    /// TableLeft..TableBottom are the margins around the plot. The dB labels appear only when
    /// TableLeft &gt;= 20, and the frequency labels only when TableBottom &gt;= 10.
    /// </summary>
    public float TableLeft { get; set; }
    public float TableRight { get; set; }
    public float TableTop { get; set; }
    public float TableBottom { get; set; }
    public Color TableColor { get; set; } = Colors.Gray;
    public Color MainCurveColor { get; set; } = Colors.DeepSkyBlue;
    public ScrollView Slv { get; set; }
    /// <summary>
    /// The highlighted band. A tap on a band sets it, and the PeqCount setter pulls it back inside
    /// range.
    /// </summary>
    public int CurrEqIndex { get; set; }
    public List<Eq> MainPeqList { get; } = new();
    /// <summary>
    /// [0] is the high-pass and [1] the low-pass; both start bypassed at 20 Hz and 20 kHz.
    /// </summary>
    public Eq[] MainHLpList { get; } = NewHlp();
    /// <summary>
    /// Keyed by channel index, each value is a [high-pass, low-pass] pair. These are drawn as thin
    /// curves with no handles.
    /// </summary>
    public Dictionary<int, Eq[]> HLpList { get; } = new();
    /// <summary>
    /// Supplies a colour per HLpList key; a missing key or a null dictionary gives Gray.
    /// </summary>
    public Dictionary<int, Color> OtherColorList { get; set; } = new();

    /// <summary>
    /// The args carry (pick type, index) as in _pickType and _pickIndex. ClickedCallback gets (-1,
    /// -1) and InitiCallback gets (0, 0).
    /// </summary>
    public event EventHandler<CurveEventArgs> ValueChanged, PressedCallback, ClickedCallback, InitiCallback;

    public EqList()
    {
        Drawable = this;
        TouchDown += onDown;
        TouchMove += onMove;
        TouchUp += onUp;
    }

    /// <summary>
    /// Resizing keeps the existing bands; new ones are peaking bands at 1000 Hz, Q 1, 0 dB.
    /// </summary>
    public int PeqCount
    {
        get => _peqCount;
        set
        {
            // A negative count becomes 0. Going from 3 to 5 appends two new bands, and going back
            // to 3 drops the last two.
            _peqCount = Math.Max(0, value);
            while (MainPeqList.Count > _peqCount) MainPeqList.RemoveAt(MainPeqList.Count - 1);
            while (MainPeqList.Count < _peqCount) MainPeqList.Add(new Eq { Fc = 1000, Q = 1, Type = CurveHead.PEQ_TYPE_PEQ });
            // With zero bands the index rests at 0 even though no band exists.
            if (CurrEqIndex >= _peqCount) CurrEqIndex = Math.Max(0, _peqCount - 1);
            Invalidate();
        }
    }

    /// <summary>
    /// Builds a new pair of Eq objects on each call, so channels never share one.
    /// </summary>
    static Eq[] NewHlp() => new[] { new Eq { Fc = 20, Bypass = 1 }, new Eq { Fc = 20000, Bypass = 1 } };

    /// <summary>
    /// Replaces any existing pair for idx with bypassed defaults.
    /// </summary>
    public void AddHlpList(int idx) => HLpList[idx] = NewHlp();

    public void SetOtherHlp(int idx, string hOrL, double fc, byte filterCode, byte bypass)
    {
        // The channel's pair is created on first use, so callers need not call AddHlpList
        // beforehand.
        if (!HLpList.ContainsKey(idx)) AddHlpList(idx);
        // "H" selects the high-pass; any other string selects the low-pass.
        Eq e = HLpList[idx][hOrL == "H" ? 0 : 1];
        e.Fc = fc; e.Type = filterCode; e.Bypass = bypass;
        Invalidate();
    }

    /// <summary>
    /// Slot 1 is the high-pass, slot 2 the low-pass; other slots are ignored.
    /// </summary>
    public void setHlp(int slot, double fc, byte filterCode, byte bypass)
    {
        if (slot != 1 && slot != 2) return;
        // Maps the 1-based slot to the array index: 1 goes to 0 and 2 goes to 1.
        Eq e = MainHLpList[slot - 1];
        e.Fc = fc; e.Type = filterCode; e.Bypass = bypass;
        Invalidate();
    }

    /// <summary>
    /// An index outside 0..PeqCount-1 is ignored, so PeqCount must be set first.
    /// </summary>
    public void setEq(int index, byte type, float fc, float gain, float q, byte bypass)
    {
        if (index < 0 || index >= MainPeqList.Count) return;
        Eq e = MainPeqList[index];
        e.Type = type; e.Fc = fc; e.Gain = gain; e.Q = q; e.Bypass = bypass;
        Invalidate();
    }

    /// <summary>
    /// Summed dB of every band plus the main high- and low-pass at f.
    /// </summary>
    public double Response(double f)
    {
        // Gains in dB of cascaded sections add, so the curve is the crossover sum plus every
        // band's magnitude.
        double db = HlpResponse(MainHLpList, f);
        foreach (Eq e in MainPeqList) db += EqMath.Magnitude(e, f);
        return db;
    }

    /// <summary>
    /// A bypassed section contributes 0 dB. Element 0 is always evaluated as a high-pass and
    /// element 1 as a low-pass.
    /// </summary>
    static double HlpResponse(Eq[] hl, double f)
        => (hl[0].Bypass != 0 ? 0 : EqMath.HlpMagnitude(CurveHead.HLP_TYPE_H, hl[0].Type, hl[0].Fc, f))
         + (hl[1].Bypass != 0 ? 0 : EqMath.HlpMagnitude(CurveHead.HLP_TYPE_L, hl[1].Type, hl[1].Fc, f));

    /// <summary>
    /// Plot size without the margins. It can be zero or negative before layout, which Draw and
    /// onMove check for.
    /// </summary>
    float PlotW => (float)Width - TableLeft - TableRight;
    float PlotH => (float)Height - TableTop - TableBottom;

    /// <summary>
    /// Linear in log10(fc): 10^CurveDotStart lands on TableLeft and 10^CurveDotEnd on TableLeft +
    /// PlotW. Values below 1 are raised to 1 so Log10 stays finite.
    /// </summary>
    public float GetOffsetX(float fc)
        => TableLeft + (float)((Math.Log10(Math.Max(fc, 1)) - CurveHead.CurveDotStart) / (CurveHead.CurveDotEnd - CurveHead.CurveDotStart)) * PlotW;

    /// <summary>
    /// +20 dB maps to TableTop and -20 dB to the bottom edge. With TableTop 10 and PlotH 200, 5 dB
    /// gives 10 + 15/40·200 = 85.
    /// </summary>
    float OffsetY(double db) => TableTop + (float)((GainRange - db) / (2 * GainRange)) * PlotH;
    /// <summary>
    /// The inverse of GetOffsetX; an x of TableLeft returns 10^CurveDotStart.
    /// </summary>
    double FreqAt(double x) => Math.Pow(10, CurveHead.CurveDotStart + (x - TableLeft) / PlotW * (CurveHead.CurveDotEnd - CurveHead.CurveDotStart));
    /// <summary>
    /// The inverse of OffsetY: with TableTop 10 and PlotH 200, a y of 85 gives 20 − 75/200·40 = 5
    /// dB.
    /// </summary>
    double GainAt(double y) => GainRange - (y - TableTop) / PlotH * 2 * GainRange;

    protected override void OnSizeAllocated(double width, double height)
    {
        base.OnSizeAllocated(width, height);
        // Pages fill the control from this callback, so it waits for the first real size.
        if (_inited || width <= 0 || height <= 0) return;
        _inited = true;
        InitiCallback?.Invoke(this, new CurveEventArgs(0, 0));
    }

    void onDown(object sender, Point p)
    {
        // Nearest handle wins, but only within PickRadius of it in both directions.
        _pickType = -1;
        double best = double.MaxValue;
        // A handle qualifies only inside a square of ±PickRadius on each axis. Among qualifiers
        // the smallest squared distance wins, so dx 30, dy 30 (d 1800) is accepted, while dx 41,
        // dy 0 is not. Because the comparison is strict, a tie keeps the earlier candidate, and
        // bands are tried before crossovers.
        void Try(int type, int idx, double fc, double db)
        {
            double dx = GetOffsetX((float)fc) - p.X, dy = OffsetY(db) - p.Y, d = dx * dx + dy * dy;
            if (Math.Abs(dx) <= PickRadius && Math.Abs(dy) <= PickRadius && d < best) { best = d; _pickType = type; _pickIndex = idx; }
        }
        for (int i = 0; i < MainPeqList.Count; i++)
            Try(0, i, MainPeqList[i].Fc, Math.Clamp(MainPeqList[i].Gain, -GainRange, GainRange));
        // Crossover handles sit on the 0 dB line. Only sections that are not bypassed can be
        // picked, as type 1 (high) or type 2 (low).
        for (int i = 0; i < 2 && HlpCount > 0; i++)
            if (MainHLpList[i].Bypass == 0) Try(i + 1, i, MainHLpList[i].Fc, 0);
        // A press that hits nothing raises no event here; onUp then reports it as a click.
        if (_pickType < 0) return;
        // Only a band becomes the current band; grabbing a crossover leaves CurrEqIndex alone.
        if (_pickType == 0) CurrEqIndex = _pickIndex;
        Invalidate();
        PressedCallback?.Invoke(this, new CurveEventArgs(_pickType, _pickIndex));
    }

    void onMove(object sender, Point p)
    {
        // The size guard keeps FreqAt and GainAt from dividing by a zero or negative plot size.
        if (_pickType < 0 || PlotW <= 0 || PlotH <= 0) return;
        // The frequency is kept to whole hertz between 20 and 20000; an x mapping to 1234.56 Hz
        // stores 1235.
        double fc = Math.Round(Math.Clamp(FreqAt(p.X), 20, 20000));
        if (_pickType == 0)
        {
            Eq e = MainPeqList[_pickIndex];
            e.Fc = fc;
            // The gain is clamped to ±GainLimit, then rounded to 0.1 dB: 17.3 becomes 15, and 3.46
            // becomes 3.5.
            e.Gain = (float)Math.Round(Math.Clamp(GainAt(p.Y), -GainLimit, GainLimit), 1);
        }
        else
        {
            // The high-pass corner never passes the low-pass corner, and the reverse.
            MainHLpList[_pickIndex].Fc = _pickType == 1 ? Math.Min(fc, MainHLpList[1].Fc) : Math.Max(fc, MainHLpList[0].Fc);
        }
        Invalidate();
        // Raised on every move event, even when rounding left the value unchanged.
        ValueChanged?.Invoke(this, new CurveEventArgs(_pickType, _pickIndex));
    }

    void onUp(object sender, Point p)
    {
        // Lifting after a pick ends the drag; a tap that picked no handle is a click on the curve
        // (Type -1), which the pages take to hide their band buttons.
        if (_pickType < 0)
            ClickedCallback?.Invoke(this, new CurveEventArgs(-1, -1));
        // Reset so a later move with no press does nothing.
        _pickType = -1;
    }

    public void Draw(ICanvas canvas, RectF dirtyRect)
    {
        float w = PlotW, h = PlotH, l = TableLeft, t = TableTop;
        // Nothing is drawn until layout gives the plot a positive size.
        if (w <= 0 || h <= 0) return;
        canvas.StrokeColor = TableColor;
        canvas.StrokeSize = 1;
        canvas.FontColor = TableColor;
        canvas.FontSize = 10;
        canvas.DrawRectangle(l, t, w, h);
        foreach (double f in GridFreqs)
        {
            float x = GetOffsetX((float)f);
            canvas.DrawLine(x, t, x, t + h);
            if (TableBottom >= 10)
                canvas.DrawString(f >= 1000 ? f / 1000 + "k" : f.ToString(), x - 20, t + h, 40, TableBottom, HorizontalAlignment.Center, VerticalAlignment.Center);
        }
        // Grid lines every 5 dB from -20 to +20, which makes nine lines.
        for (float db = -GainRange; db <= GainRange; db += 5)
        {
            float y = OffsetY(db);
            canvas.DrawLine(l, y, l + w, y);
            if (l >= 20)
                canvas.DrawString(db.ToString(), 0, y - 6, l - 2, 12, HorizontalAlignment.Right, VerticalAlignment.Center);
        }
        // The clip keeps the curves inside the table. Other channels are drawn first so the main
        // curve lies on top. RestoreState lifts the clip so handles at the edges are not cut off.
        canvas.SaveState();
        canvas.ClipRectangle(l, t, w, h);
        foreach (var kv in HLpList)
            DrawCurve(canvas, f => HlpResponse(kv.Value, f), OtherColorList != null && OtherColorList.TryGetValue(kv.Key, out Color c) ? c : Colors.Gray, 1.5f);
        DrawCurve(canvas, Response, MainCurveColor, 2);
        canvas.RestoreState();
        float r = EqWidth / 2;
        // Crossover handles are drawn on the 0 dB line in HpBtnColor, labelled H or L. Bypassed
        // ones are skipped, which matches what onDown can pick.
        if (HlpCount > 0)
            for (int i = 0; i < 2; i++)
            {
                if (MainHLpList[i].Bypass != 0) continue;
                canvas.StrokeColor = HpBtnColor;
                canvas.FontColor = HpBtnColor;
                float x = GetOffsetX((float)MainHLpList[i].Fc), y = OffsetY(0);
                canvas.DrawCircle(x, y, r);
                canvas.DrawString(i == 0 ? "H" : "L", x - r, y - r, 2 * r, 2 * r, HorizontalAlignment.Center, VerticalAlignment.Center);
            }
        if (!IsDrawItem) return;
        canvas.FontSize = 11;
        for (int i = 0; i < MainPeqList.Count; i++)
        {
            Eq e = MainPeqList[i];
            // Clamping puts an off-scale band on the border, where onDown also looks for it.
            float x = GetOffsetX((float)e.Fc), y = OffsetY(Math.Clamp(e.Gain, -GainRange, GainRange));
            // The current band is drawn in MainCurveColor with a 35% fill, a bypassed band in
            // DimGray and any other band in White. Labels are 1-based.
            Color c = i == CurrEqIndex ? MainCurveColor : (e.Bypass != 0 ? Colors.DimGray : Colors.White);
            if (i == CurrEqIndex) { canvas.FillColor = c.WithAlpha(0.35f); canvas.FillCircle(x, y, r); }
            canvas.StrokeColor = c;
            canvas.FontColor = c;
            canvas.DrawCircle(x, y, r);
            canvas.DrawString((i + 1).ToString(), x - r, y - r, 2 * r, 2 * r, HorizontalAlignment.Center, VerticalAlignment.Center);
        }
    }

    void DrawCurve(ICanvas canvas, Func<double, double> db, Color color, float size)
    {
        var path = new PathF();
        // The curve is sampled every 2 units across the plot, so a width of 300 gives about 151
        // points.
        for (float x = TableLeft; x <= TableLeft + PlotW; x += 2)
        {
            // The curve is clamped to ±40 dB, twice the axis range. Steep crossover slopes then
            // end just past the clipped edge instead of running to very large values.
            float y = OffsetY(Math.Clamp(db(FreqAt(x)), -2 * GainRange, 2 * GainRange));
            if (path.Count == 0) path.MoveTo(x, y); else path.LineTo(x, y);
        }
        canvas.StrokeColor = color;
        canvas.StrokeSize = size;
        canvas.DrawPath(path);
    }
}
