using System.IO.Compression;
using Streamline.Presentation.Helpers;

namespace Streamline.Presentation.UI.Views;

/// <summary>
/// The signature field's pad, on a modal page over the app: the finger's strokes on the pad, Clear,
/// Cancel and Save, which gives the strokes as a PNG image (black on transparent). A read-only
/// field, or one already signed, shows its image.
/// </summary>
public class SignaturePadPage : ContentPage
{
    private const float StrokeWidth = 3;
    private readonly TaskCompletionSource<byte[]> _result = new();
    private readonly List<List<PointF>> _strokes = [];
    private readonly GraphicsView _pad;

    private SignaturePadPage(string title, byte[] image, bool readOnly)
    {
        _pad = new GraphicsView { HeightRequest = 200, BackgroundColor = Colors.White, Drawable = new StrokesDrawable(_strokes) };
        AutomationProperties.SetName(_pad, title);
        _pad.StartInteraction += (_, e) => AddStroke(e.Touches);
        _pad.DragInteraction += (_, e) => ExtendStroke(e.Touches);

        var buttons = new HorizontalStackLayout { Spacing = 12, HorizontalOptions = LayoutOptions.End };
        var cancel = new Button { Text = "Cancel" };
        cancel.Clicked += (_, _) => _result.TrySetResult(null);
        buttons.Add(cancel);
        // A read-only pad has no Clear or Save, so it can only give null.
        if (!readOnly)
        {
            var clear = new Button { Text = "Clear" };
            clear.Clicked += (_, _) =>
            {
                _strokes.Clear();
                _pad.Invalidate();
            };
            var save = new Button { Text = "Save" };
            // Save with no strokes gives null, the same as Cancel.
            save.Clicked += (_, _) => _result.TrySetResult(_strokes.Count == 0 ? null : ToPng());
            buttons.Insert(0, clear);
            buttons.Add(save);
        }

        var content = new VerticalStackLayout { Padding = 20, Spacing = 16, VerticalOptions = LayoutOptions.Center };
        content.Add(new Label { Text = title, FontAttributes = FontAttributes.Bold, FontSize = 16 });
        if (image is { Length: > 0 })
            content.Add(new Image { Source = ImageSource.FromStream(() => new MemoryStream(image)), HeightRequest = 200 });
        if (!readOnly)
            content.Add(_pad);
        content.Add(buttons);
        Content = content;
    }

    /// <summary>
    /// The new signature, or null when the pad is cancelled or left empty.
    /// </summary>
    public static async Task<byte[]> SignAsync(string title, byte[] image, bool readOnly)
    {
        var navigation = DialogHost.Page?.Navigation;
        if (navigation == null)
            return null;

        var page = new SignaturePadPage(title, image, readOnly);
        await navigation.PushModalAsync(page, false);
        var signature = await page._result.Task;
        if (navigation.ModalStack.Count > 0 && navigation.ModalStack[^1] == page)
            await navigation.PopModalAsync(false);
        return signature;
    }

    protected override bool OnBackButtonPressed()
    {
        _result.TrySetResult(null);
        return true;
    }

    private void AddStroke(PointF[] touches)
    {
        // Only the first touch is taken, so a second finger adds nothing.
        _strokes.Add([.. touches.Take(1)]);
        _pad.Invalidate();
    }

    private void ExtendStroke(PointF[] touches)
    {
        // A drag with no stroke started begins a new one instead of failing on an empty list.
        if (_strokes.Count == 0)
            _strokes.Add([]);
        _strokes[^1].AddRange(touches.Take(1));
        _pad.Invalidate();
    }

    /// <summary>
    /// The strokes drawn into an image of the pad's size, each line as a run of square dots.
    /// </summary>
    private byte[] ToPng()
    {
        // Before layout the width is 0. The rightmost point plus one stroke width is then used,
        // and always at least 1 px. For example, a largest X of 120.4 gives ceil(123.4) = 124.
        var width = Math.Max(1, (int)Math.Ceiling(_pad.Width > 0 ? _pad.Width : _strokes.SelectMany(s => s).Max(p => p.X) + StrokeWidth));
        var height = Math.Max(1, (int)Math.Ceiling(_pad.Height > 0 ? _pad.Height : _pad.HeightRequest));
        // Zeroed RGBA is transparent black. Setting only the alpha byte to 255 makes a pixel
        // opaque black.
        var pixels = new byte[width * height * 4];
        void Dot(float x, float y)
        {
            // With StrokeWidth 3, a dot at y = 10 covers rows (int)8.5 through (int)11.5, that is
            // 8 to 11. Pixels outside the image are skipped.
            for (var py = (int)(y - StrokeWidth / 2); py <= (int)(y + StrokeWidth / 2); py++)
            for (var px = (int)(x - StrokeWidth / 2); px <= (int)(x + StrokeWidth / 2); px++)
                if (px >= 0 && py >= 0 && px < width && py < height)
                    pixels[(py * width + px) * 4 + 3] = 255;
        }

        foreach (var stroke in _strokes)
        {
            for (var i = 0; i < stroke.Count; i++)
            {
                // The first point is joined to itself, so a lone tap still leaves a dot.
                var from = stroke[Math.Max(0, i - 1)];
                var to = stroke[i];
                // The number of steps is the longer axis distance rounded up, so dots fall at most
                // 1 px apart. For example, (0,0) to (5,2) gives 5 steps and 6 dots.
                var steps = Math.Max(1, (int)Math.Ceiling(Math.Max(Math.Abs(to.X - from.X), Math.Abs(to.Y - from.Y))));
                for (var s = 0; s <= steps; s++)
                    Dot(from.X + (to.X - from.X) * s / steps, from.Y + (to.Y - from.Y) * s / steps);
            }
        }

        return Png.Encode(width, height, pixels);
    }

    private sealed class StrokesDrawable(List<List<PointF>> strokes) : IDrawable
    {
        public void Draw(ICanvas canvas, RectF dirtyRect)
        {
            canvas.StrokeColor = Colors.Black;
            canvas.StrokeSize = StrokeWidth;
            foreach (var stroke in strokes)
            {
                // Lines start at the second point, so a one-point stroke shows nothing on screen,
                // though the PNG gets a dot.
                for (var i = 1; i < stroke.Count; i++)
                    canvas.DrawLine(stroke[i - 1], stroke[i]);
            }
        }
    }

    /// <summary>
    /// PNG of 8-bit RGBA pixels: the signature, IHDR, one zlib IDAT of unfiltered rows, IEND.
    /// </summary>
    private static class Png
    {
        /// <summary>
        /// This is the CRC-32 table for the reflected polynomial 0xEDB88320, which PNG chunks use.
        /// </summary>
        private static readonly uint[] CrcTable = Enumerable.Range(0, 256).Select(n =>
        {
            var c = (uint)n;
            for (var k = 0; k < 8; k++)
                c = (c & 1) != 0 ? 0xEDB88320 ^ (c >> 1) : c >> 1;
            return c;
        }).ToArray();

        public static byte[] Encode(int width, int height, byte[] rgba)
        {
            using var png = new MemoryStream();
            png.Write([0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A]);
            var header = new byte[13];
            WriteInt(header, 0, width);
            WriteInt(header, 4, height);
            header[8] = 8; // bit depth
            // Compression, filter and interlace stay 0, which PNG requires for the first two and
            // which means no interlacing.
            header[9] = 6; // RGBA
            Chunk(png, "IHDR", header);

            using var data = new MemoryStream();
            // The stream is left open so data can be read after disposal, and disposal flushes the
            // last compressed bytes.
            using (var zlib = new ZLibStream(data, CompressionLevel.Optimal, true))
            {
                for (var y = 0; y < height; y++)
                {
                    // Every row starts with filter type 0 (None); without it the image data is
                    // invalid.
                    zlib.WriteByte(0);
                    zlib.Write(rgba, y * width * 4, width * 4);
                }
            }

            Chunk(png, "IDAT", data.ToArray());
            Chunk(png, "IEND", []);
            return png.ToArray();
        }

        private static void Chunk(Stream png, string type, byte[] data)
        {
            var typed = new byte[4 + data.Length];
            // The chunk type must be exactly four ASCII letters.
            System.Text.Encoding.ASCII.GetBytes(type, 0, 4, typed, 0);
            data.CopyTo(typed, 4);
            var length = new byte[4];
            WriteInt(length, 0, data.Length);
            png.Write(length);
            png.Write(typed);
            // The CRC covers the type and the data but not the length. It starts at all ones and
            // is inverted at the end.
            var crc = 0xFFFFFFFFu;
            foreach (var b in typed)
                crc = CrcTable[(crc ^ b) & 0xFF] ^ (crc >> 8);
            var checksum = new byte[4];
            WriteInt(checksum, 0, (int)(crc ^ 0xFFFFFFFFu));
            png.Write(checksum);
        }

        private static void WriteInt(byte[] buffer, int offset, int value)
        {
            // PNG integers are big-endian.
            buffer[offset] = (byte)(value >> 24);
            buffer[offset + 1] = (byte)(value >> 16);
            buffer[offset + 2] = (byte)(value >> 8);
            buffer[offset + 3] = (byte)value;
        }
    }
}
