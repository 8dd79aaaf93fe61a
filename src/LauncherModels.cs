/*
 * Defines plain data holders for server details, a client file manifest, user settings and a
 * launcher release record, plus five owner-drawn Windows Forms controls. The animated controls
 * hold a position value that changes only when their owner calls Advance. Each call nudges that
 * value and invalidates, so OnPaint redraws from it; nothing in these classes starts a timer.
 * GoldBar turns Value against Maximum into a filled width, and the two buttons pick their face
 * colour from hover and press flags set by mouse events. StageRail caches its static artwork in a
 * bitmap that SetPhase discards to redraw the step rail, and it moves its parent form while the
 * left button is held over it.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

internal sealed class ServerInfo {
    public string host { get; set; }
    public int port { get; set; }
    public string password { get; set; }
    public string name { get; set; }
}

internal sealed class ClientFile {
    public string path { get; set; }
    public int size { get; set; }
    public string sha256 { get; set; }
    public bool critical { get; set; }
}

/// <summary>
/// Groups the manifest version, base URL, server details and file list; as auto-properties, server
/// and files stay null until assigned.
/// </summary>
internal sealed class ClientManifest {
    public string version { get; set; }
    public string baseUrl { get; set; }
    public ServerInfo server { get; set; }
    public List<ClientFile> files { get; set; }
}

internal sealed class Settings {
    public string nick { get; set; }
    public string gta { get; set; }
}

internal sealed class LauncherRelease {
    public string build { get; set; }
    public string file { get; set; }
    public string sha256 { get; set; }
    public int size { get; set; }
}

internal sealed class JobResult {
    public int ok { get; set; }
    public int missing { get; set; }
    public int mismatch { get; set; }
    public int failed { get; set; }
    public int foreign { get; set; }
    public int updated { get; set; }
    public List<string> lines { get; } = new List<string>();
    public List<string> foreignPaths { get; } = new List<string>();
}

/// <summary>
/// A slim gold bar with a gliding shine, painted directly (no child
/// controls).
/// </summary>
internal sealed class GoldBar : Control {
    /// <summary>
    /// Starts at 1, and the Maximum setter never lets it drop below 1, so the division in OnPaint
    /// never divides by zero.
    /// </summary>
    private int max = 1;
    private int val;
    /// <summary>
    /// Sweep position as a fraction of the width. Advance keeps it between -0.15 and 1.35, so the
    /// 56-pixel highlight starts and ends off the visible area.
    /// </summary>
    private float shine;

    public GoldBar() {
        SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint
            | ControlStyles.OptimizedDoubleBuffer, true);
        Height = 10;
        BackColor = Color.FromArgb(22, 18, 14);
    }

    public int Maximum {
        get { return max; }
        // Lowering Maximum below the current value clamps val too, so the bar never paints wider
        // than the control.
        set { max = value < 1 ? 1 : value; if (val > max) val = max; Invalidate(); }
    }

    public int Value {
        get { return val; }
        // Clamps the value into 0..Maximum before storing it; with Maximum 100, setting 150 stores
        // 100 and setting -5 stores 0.
        set {
            int v = value;
            if (v < 0) v = 0;
            if (v > max) v = max;
            val = v;
            Invalidate();
        }
    }

    /// <summary>
    /// Each call moves the shine by 0.018, so about 84 calls carry it from -0.15 past 1.35, where
    /// it wraps back to the left.
    /// </summary>
    public void Advance() {
        shine += 0.018f;
        if (shine > 1.35f) shine = -0.15f;
        Invalidate();
    }

    protected override void OnPaint(PaintEventArgs e) {
        Graphics g = e.Graphics;
        g.Clear(Color.FromArgb(22, 18, 14));
        int filled = 0;
        // The long cast keeps Width * val from overflowing int. With Width 300, val 50 and max
        // 200, filled is 15000 / 200 = 75 pixels.
        if (max > 0 && val > 0) filled = (int)((long)Width * val / max);
        if (filled > 0) {
            // Math.Max keeps the gradient rectangle at least 1 by 1, because LinearGradientBrush
            // throws on an empty rectangle.
            using (LinearGradientBrush fill = new LinearGradientBrush(new Rectangle(0, 0,
                Math.Max(filled, 1), Math.Max(Height, 1)),
                Color.FromArgb(168, 104, 28), Color.FromArgb(244, 196, 92),
                LinearGradientMode.Horizontal)) {
                g.FillRectangle(fill, 0, 0, filled, Height);
            }
            using (SolidBrush crest = new SolidBrush(Color.FromArgb(255, 228, 160))) {
                // A one-pixel pale line along the top edge of the filled part only.
                g.FillRectangle(crest, 0, 0, filled, 1);
            }
        }
        // Maps shine onto x with a 90-pixel lead-in. With Width 300 and shine 0.5, hx = 195 - 90 =
        // 105; at shine -0.15, hx is -148, fully off the left edge.
        int hx = (int)(shine * (Width + 90)) - 90;
        // The sweep crosses the whole width, not just the filled part; it is stronger (alpha 90)
        // once anything is filled and faint (alpha 36) on an empty bar.
        using (SolidBrush sweep = new SolidBrush(Color.FromArgb(filled > 0 ? 90 : 36, 255, 236, 190))) {
            g.FillRectangle(sweep, hx, 0, 56, Height);
        }
    }
}

/// <summary>
/// The gold pill: filled gold face, dark text, and a pale shine that glides
/// across (paused while the button is disabled).
/// </summary>
internal sealed class SheenButton : Button {
    /// <summary>
    /// Shine position in 0..1, advanced only by Advance.
    /// </summary>
    private float sweep;
    private bool hot;
    private bool pressed;

    public SheenButton() {
        SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint
            | ControlStyles.OptimizedDoubleBuffer, true);
        FlatStyle = FlatStyle.Flat;
        FlatAppearance.BorderSize = 0;
        Cursor = Cursors.Hand;
        // Space/Enter activate the button; the focus ring draws in its own tone.
        TabStop = true;
    }

    /// <summary>
    /// Returns early while hidden, so the shine freezes and no repaint is queued. At 0.012 per
    /// call, one full pass takes about 84 calls.
    /// </summary>
    public void Advance() {
        if (!Visible) return;
        sweep += 0.012f;
        if (sweep > 1f) sweep -= 1f;
        Invalidate();
    }

    protected override void OnMouseEnter(EventArgs e) { hot = true; Invalidate(); base.OnMouseEnter(e); }
    /// <summary>
    /// Leaving clears both flags, so the face drops back to its resting colour even if the button
    /// was still held.
    /// </summary>
    protected override void OnMouseLeave(EventArgs e) { hot = false; pressed = false; Invalidate(); base.OnMouseLeave(e); }
    protected override void OnMouseDown(MouseEventArgs e) {
        // Only the left button sets pressed, but any button triggers a repaint.
        if (e.Button == MouseButtons.Left) pressed = true;
        Invalidate();
        base.OnMouseDown(e);
    }
    protected override void OnMouseUp(MouseEventArgs e) { pressed = false; Invalidate(); base.OnMouseUp(e); }
    protected override void OnEnabledChanged(EventArgs e) { Invalidate(); base.OnEnabledChanged(e); }

    protected override void OnPaint(PaintEventArgs e) {
        Graphics g = e.Graphics;
        g.SmoothingMode = SmoothingMode.AntiAlias;
        g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.ClearTypeGridFit;
        Rectangle r = new Rectangle(0, 0, Width - 1, Height - 1);
        Color face = Color.FromArgb(229, 169, 60);
        // Precedence is disabled, then pressed, then hot, then the resting gold.
        if (!Enabled) face = Color.FromArgb(92, 78, 52);
        else if (pressed) face = Color.FromArgb(168, 112, 28);
        else if (hot) face = Color.FromArgb(244, 196, 96);
        using (SolidBrush fillBrush = new SolidBrush(face)) {
            g.FillRectangle(fillBrush, r);
        }
        // The band is skipped while disabled, which pauses the shine on screen even if Advance
        // keeps running. bx runs from -160 at sweep 0 to Width at sweep 1, so the band enters from
        // the left and leaves on the right.
        if (Enabled && Width > 20 && Height > 4) {
            int band = 160;
            int bx = (int)(sweep * (Width + band)) - band;
            Rectangle bandRect = new Rectangle(bx, 0, band, Height);
            using (LinearGradientBrush pale = new LinearGradientBrush(bandRect,
                Color.Transparent, Color.Transparent, LinearGradientMode.Horizontal)) {
                // Transparent at both ends with a peak in the middle; the peak drops from alpha
                // 110 to 40 while pressed.
                ColorBlend blend = new ColorBlend();
                blend.Positions = new float[] { 0f, 0.5f, 1f };
                blend.Colors = new Color[] {
                    Color.FromArgb(0, 255, 248, 220),
                    Color.FromArgb(pressed ? 40 : 110, 255, 248, 220),
                    Color.FromArgb(0, 255, 248, 220) };
                pale.InterpolationColors = blend;
                g.FillRectangle(pale, bandRect);
            }
        }
        // Focus brightens the inner frame and widens it to 2 pixels; it serves as the focus ring.
        Color frame = Focused ? Color.FromArgb(255, 250, 230) : Color.FromArgb(255, 228, 170);
        using (Pen edge = new Pen(frame, Focused ? 2f : 1f)) {
            g.DrawRectangle(edge, 1, 1, Width - 3, Height - 3);
        }
        using (SolidBrush ink = new SolidBrush(Color.FromArgb(92, 52, 10))) {
            // A 5-pixel dark strip along the bottom; the text rectangle below stops 4 pixels
            // short, so the label centres above it.
            g.FillRectangle(ink, 0, Height - 5, Width, 5);
        }
        TextRenderer.DrawText(g, Text, Font,
            new Rectangle(0, 0, Width, Height - 4), Color.FromArgb(28, 14, 4),
            TextFormatFlags.EndEllipsis | TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter);
        // No synthesized focus rectangle: the gold frame above is the ring.
    }
}

/// <summary>
/// The quiet companion: dark face, gold edge, gold text; the face warms
/// while hovered or pressed.
/// </summary>
internal sealed class InkButton : Button {
    private bool hot;
    private bool pressed;

    public InkButton() {
        SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint
            | ControlStyles.OptimizedDoubleBuffer, true);
        FlatStyle = FlatStyle.Flat;
        FlatAppearance.BorderSize = 0;
        Cursor = Cursors.Hand;
        // Own gold text on its own dark ground, never the inherited parent colors.
        BackColor = Color.FromArgb(9, 10, 13);
        ForeColor = Color.FromArgb(229, 169, 60);
    }

    protected override void OnMouseEnter(EventArgs e) { hot = true; Invalidate(); base.OnMouseEnter(e); }
    protected override void OnMouseLeave(EventArgs e) { hot = false; pressed = false; Invalidate(); base.OnMouseLeave(e); }
    protected override void OnMouseDown(MouseEventArgs e) {
        if (e.Button == MouseButtons.Left) pressed = true;
        Invalidate();
        base.OnMouseDown(e);
    }
    protected override void OnMouseUp(MouseEventArgs e) { pressed = false; Invalidate(); base.OnMouseUp(e); }

    protected override void OnPaint(PaintEventArgs e) {
        Graphics g = e.Graphics;
        g.SmoothingMode = SmoothingMode.AntiAlias;
        g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.ClearTypeGridFit;
        Color fill = Color.FromArgb(12, 13, 18);
        // Pressed wins over hot, so holding the button shows the warmest face.
        if (pressed) fill = Color.FromArgb(42, 32, 16);
        else if (hot) fill = Color.FromArgb(26, 22, 16);
        using (SolidBrush fillBrush = new SolidBrush(fill)) {
            g.FillRectangle(fillBrush, 0, 0, Width, Height);
        }
        // Only hover brightens the edge; a press while hovering also keeps the bright edge because
        // hot stays set.
        Color edge = hot ? Color.FromArgb(255, 214, 120) : Color.FromArgb(229, 169, 60);
        using (Pen border = new Pen(edge, 1f)) {
            g.DrawRectangle(border, 0, 0, Width - 1, Height - 1);
        }
        // Text uses ForeColor, so changing ForeColor recolours the label, unlike SheenButton's
        // fixed dark ink.
        TextRenderer.DrawText(g, Text, Font,
            new Rectangle(0, 0, Width, Height), ForeColor,
            TextFormatFlags.EndEllipsis | TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter);
    }
}

/// <summary>
/// A slim gold hairline with one shine crossing it, dark ground.
/// </summary>
internal sealed class GoldRule : Control {
    /// <summary>
    /// Shine position in 0..1, advanced only by Advance.
    /// </summary>
    private float sweep;

    public GoldRule() {
        SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint
            | ControlStyles.OptimizedDoubleBuffer, true);
        Height = 4;
        BackColor = Color.FromArgb(9, 10, 13);
    }

    public void Advance() {
        sweep += 0.012f;
        if (sweep > 1f) sweep -= 1f;
        Invalidate();
    }

    protected override void OnPaint(PaintEventArgs e) {
        Graphics g = e.Graphics;
        // A faint two-pixel line on rows 1 and 2 under the moving gold band.
        using (SolidBrush glow = new SolidBrush(Color.FromArgb(36, 229, 169, 60))) {
            g.FillRectangle(glow, 0, 1, Width, 2);
        }
        int band = 90;
        // bx goes from -90 at sweep 0 to Width at sweep 1, so the 90-pixel solid band crosses the
        // full rule each cycle.
        int bx = (int)(sweep * (Width + band)) - band;
        using (SolidBrush gold = new SolidBrush(Color.FromArgb(229, 169, 60))) {
            g.FillRectangle(gold, bx, 0, band, Height);
        }
    }
}

/// <summary>
/// The side stage: a cached plate with the title and the three-step rail,
/// plus a moving shine and rising embers. Dragging it moves the form.
/// </summary>
internal sealed class StageRail : Control {
    /// <summary>
    /// Passed in by the caller; Dispose here does not release these fonts.
    /// </summary>
    private readonly Font displayFont;
    private readonly Font bodyFont;
    private readonly Font bodyBold;
    /// <summary>
    /// Parallel per-ember arrays, all 22 long and indexed together: x, y, rise per Advance call,
    /// and diameter; pa holds each ember's alpha.
    /// </summary>
    private readonly float[] px, py, pv, pr;
    private readonly byte[] pa;
    /// <summary>
    /// Selects which rail steps are drawn on or done in EnsurePlate.
    /// </summary>
    private int phase;
    private float sweep;
    /// <summary>
    /// Cached static artwork; null means it is rebuilt on the next paint.
    /// </summary>
    private Bitmap plate;
    private bool drag;
    private Point dragAt;

    public StageRail(Font displayFont, Font bodyFont, Font bodyBold) {
        this.displayFont = displayFont;
        this.bodyFont = bodyFont;
        this.bodyBold = bodyBold;
        SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint
            | ControlStyles.OptimizedDoubleBuffer, true);
        Width = 380;
        BackColor = Color.FromArgb(8, 9, 12);
        px = new float[22]; py = new float[22]; pv = new float[22]; pr = new float[22]; pa = new byte[22];
        // The fixed seed gives the same ember layout every run: x 18..348, y 0..700, speed
        // 0.12..0.5, diameter 1.1..3.3, alpha 18..65.
        Random r = new Random(90);
        for (int i = 0; i < px.Length; i++) {
            px[i] = 18 + (float)r.NextDouble() * 330f;
            py[i] = (float)r.NextDouble() * 700f;
            pv[i] = 0.12f + (float)r.NextDouble() * 0.38f;
            pr[i] = 1.1f + (float)r.NextDouble() * 2.2f;
            pa[i] = (byte)(18 + r.Next(48));
        }
    }

    public void SetPhase(int next) {
        // An unchanged phase returns early, so the cached plate is not rebuilt needlessly.
        if (phase == next) return;
        phase = next;
        if (plate != null) plate.Dispose();
        plate = null; // the rail column is redrawn for the new phase
        Invalidate();
    }

    public void Advance() {
        // Before layout gives a height, 700 is used, matching the initial y spread.
        int h = Height > 0 ? Height : 700;
        sweep += 0.008f;
        if (sweep > 1f) sweep -= 1f;
        for (int i = 0; i < py.Length; i++) {
            py[i] -= pv[i];
            // An ember that rises past -8 re-enters 8 pixels below the bottom with the same x,
            // speed and size.
            if (py[i] < -8f) {
                py[i] = h + 8f;
            }
        }
        Invalidate();
    }

    private void EnsurePlate() {
        // The cache is reused only while its size matches the control, so any resize rebuilds it.
        if (plate != null && plate.Width == Width && plate.Height == Height) return;
        // Too small to draw: the plate is left as is, and OnPaint clears the ground if it is null.
        if (Width < 2 || Height < 2) return;
        if (plate != null) plate.Dispose();
        plate = new Bitmap(Width, Height);
        using (Graphics g = Graphics.FromImage(plate)) {
            g.Clear(Color.FromArgb(8, 9, 12));
            g.SmoothingMode = SmoothingMode.AntiAlias;
            g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.ClearTypeGridFit;
            using (SolidBrush aura = new SolidBrush(Color.FromArgb(36, 229, 169, 60))) {
                g.FillEllipse(aura, -120, -80, 360, 280);
            }
            using (SolidBrush gold = new SolidBrush(Color.FromArgb(229, 169, 60)))
            using (SolidBrush pale = new SolidBrush(Color.FromArgb(244, 241, 234)))
            using (SolidBrush soft = new SolidBrush(Color.FromArgb(176, 168, 154)))
            using (Font huge = new Font(displayFont.FontFamily, 54f, FontStyle.Regular, GraphicsUnit.Point))
            using (Font huge2 = new Font(displayFont.FontFamily, 72f, FontStyle.Regular, GraphicsUnit.Point)) {
                g.DrawString("LOS SANTOS", bodyBold, gold, 32f, 36f);
                g.DrawString("NOVA", huge, pale, 28f, 58f);
                g.DrawString("77", huge2, gold, 28f, 118f);
                g.DrawString("ROLEPLAY", bodyBold, gold, 32f, 236f);
                g.DrawString("Jeden świat. Setki historii.", bodyFont, soft, 32f, 262f);
                // This line is placed from the bottom edge, so it tracks the control's height.
                g.DrawString("portal.example", bodyFont, soft, 32f, Height - 48f);
            }
            // Step states by phase: 0 turns step 1 on; 1 marks step 1 done and step 2 on; 2 marks
            // steps 1 and 2 done and step 3 on; 3 marks step 1 done and step 2 on again.
            DrawStep(g, 400, "01", "Miasto", phase == 0, phase > 0);
            DrawStep(g, 458, "02", "Klient", phase == 1 || phase == 3, phase == 2);
            DrawStep(g, 516, "03", "Postać", phase == 2, false);
        }
    }

    private void DrawStep(Graphics g, int y, string index, string title, bool on, bool done) {
        // Cards are 48 high and placed 58 apart, leaving 10-pixel gaps.
        Rectangle card = new Rectangle(28, y, 320, 48);
        Color ring = on ? Color.FromArgb(40, 229, 169, 60) : Color.FromArgb(18, 255, 255, 255);
        using (SolidBrush fillBrush = new SolidBrush(ring)) {
            g.FillRectangle(fillBrush, card);
        }
        // Only active or completed steps get an outline: strong (alpha 220) when active, dimmer
        // (alpha 110) when done.
        if (on || done) {
            using (Pen edge = new Pen(Color.FromArgb(on ? 220 : 110, 229, 169, 60), 1f)) {
                g.DrawRectangle(edge, card.X, card.Y, card.Width - 1, card.Height - 1);
            }
        }
        Color num = on || done ? Color.FromArgb(229, 169, 60) : Color.FromArgb(120, 110, 96);
        using (SolidBrush numBrush = new SolidBrush(num)) {
            g.DrawString(index, bodyBold, numBrush, 44f, y + 14f);
        }
        // Title colour is pale when active, gold when done and grey otherwise; only the active
        // title is bold.
        Color text = on ? Color.FromArgb(244, 241, 234)
            : (done ? Color.FromArgb(229, 169, 60) : Color.FromArgb(150, 142, 128));
        using (SolidBrush textBrush = new SolidBrush(text)) {
            g.DrawString(title, on ? bodyBold : bodyFont, textBrush, 96f, y + 14f);
        }
    }

    protected override void OnPaint(PaintEventArgs e) {
        EnsurePlate();
        if (plate != null) {
            e.Graphics.DrawImageUnscaled(plate, 0, 0);
        } else {
            e.Graphics.Clear(Color.FromArgb(8, 9, 12));
        }
        // The shine's left edge runs from x 32 to 182 along a fixed line at y 232.
        int hx = 32 + (int)(sweep * 150f);
        using (Pen trail = new Pen(Color.FromArgb(70, 229, 169, 60), 1f)) {
            e.Graphics.DrawLine(trail, 32, 232, 210, 232);
        }
        using (SolidBrush shineBrush = new SolidBrush(Color.FromArgb(230, 255, 236, 190))) {
            e.Graphics.FillRectangle(shineBrush, hx, 230, 42, 3);
        }
        // Embers are painted after the plate, so they float over the title and rail; each gets its
        // own brush for its alpha.
        for (int i = 0; i < px.Length; i++) {
            using (SolidBrush ember = new SolidBrush(Color.FromArgb(pa[i], 229, 186, 92))) {
                e.Graphics.FillEllipse(ember, px[i], py[i], pr[i], pr[i]);
            }
        }
    }

    protected override void OnMouseDown(MouseEventArgs e) {
        if (e.Button == MouseButtons.Left) {
            drag = true;
            // The press point is kept in control coordinates as the drag anchor.
            dragAt = e.Location;
        }
        base.OnMouseDown(e);
    }

    protected override void OnMouseMove(MouseEventArgs e) {
        if (drag) {
            Form parent = FindForm();
            if (parent != null) {
                // The control moves with its form, so the pointer's offset from the anchor is how
                // far it moved since the last event. A press at (50,20) followed by a move to
                // (55,18) shifts the form by +5, -2, keeping the grabbed point under the cursor.
                parent.Location = new Point(parent.Location.X + e.X - dragAt.X, parent.Location.Y + e.Y - dragAt.Y);
            }
        }
        base.OnMouseMove(e);
    }

    protected override void OnMouseUp(MouseEventArgs e) {
        // Any button release ends the drag.
        drag = false;
        base.OnMouseUp(e);
    }

    protected override void Dispose(bool disposing) {
        // Only the cached plate is released, and only on an explicit dispose.
        if (disposing && plate != null) plate.Dispose();
        base.Dispose(disposing);
    }
}
