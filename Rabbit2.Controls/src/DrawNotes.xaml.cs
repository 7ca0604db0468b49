/*
 * Lets the user draw freehand notes over a blank canvas or a road book line's saved PNG and save
 * the result back to that file. OpenDialog loads the line's existing note into originalBitmap,
 * resets the stroke lists and shows the view. Touch events build one SKPath per touch id. The
 * paint handler burns finished strokes into originalBitmap and draws the unfinished ones on top.
 * OK renders the bitmap plus any unfinished strokes into a PNG, replaces the file and clears the
 * image cache entry for that path before closing; Cancel closes without saving.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using Xamarin.Forms;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using TouchTracking;
using Rabbit2.Services.Models;
using FFImageLoading.Cache;
using Rabbit2.Services;
using Rabbit2.Services.Helpers;
using System.IO;

namespace Rabbit2.Controls
{
    public partial class DrawNotes : ContentView
    {
        /// <summary>
        /// Raised by CloseDialog with null sender and args, after both OK and Cancel.
        /// </summary>
        public event EventHandler OnCloseDialog;

        public ICommand OkCommand { get; private set; }
        public ICommand CancelCommand { get; private set; }

        /// <summary>
        /// The line being edited; its RefNumber names the note file, so OpenDialog must set it
        /// before OK or Cancel run.
        /// </summary>
        private RoadBookLine roadBookLine;

        /// <summary>
        /// Canvas size from the most recent paint pass; it stays empty until the canvas has painted
        /// once, and BtnOk_Clicked saves nothing in that case.
        /// </summary>
        SKImageInfo skInfo;
        /// <summary>
        /// Holds every finished stroke as pixels, either loaded from the note file or created blank
        /// at canvas size by the paint handler when null.
        /// </summary>
        SKBitmap originalBitmap = null;
        bool penIsSolid = false;

        /// <summary>
        /// Strokes still under a finger, keyed by touch id so several fingers can draw at once.
        /// </summary>
        Dictionary<long, SKPath> inProgressPaths = new Dictionary<long, SKPath>();

        /// <summary>
        /// Finished strokes waiting for the next paint pass to draw them into originalBitmap.
        /// </summary>
        List<CompletedPath> completedPaths = new List<CompletedPath>();

        /// <summary>
        /// A color, size or eraser change replaces this object rather than changing it, so strokes
        /// already queued in completedPaths keep the paint they were drawn with.
        /// </summary>
        SKPaint paint = new SKPaint
        {
            Style = SKPaintStyle.Stroke,
            Color = SKColors.Red,
            StrokeWidth = 40f,
            StrokeCap = SKStrokeCap.Round,
            StrokeJoin = SKStrokeJoin.Round
        };

        public DrawNotes()
        {
            InitializeComponent();

            // Creates the note folder up front so OK can later create note files in it.
            string directory = CrossSystemIO.Instance.PathCombineWithRootDir("rbk");
            if (!CrossSystemIO.Instance.DirectoryExists(directory))
            {
                CrossSystemIO.Instance.DirectoryCreate(directory);
            }

            this.IsVisible = false;

            listRoadBook.ItemTemplate = new DataTemplate(typeof(RoadBookViewCell));

            btnCancel.Clicked += BtnCancel_Clicked;

            btnOk.Clicked += BtnOk_Clicked;

            btnColorYellow.GestureRecognizers.Add(new TapGestureRecognizer()
            {
                Command = new Command(ChangePaintColor),
                CommandParameter = Color.Yellow,
                NumberOfTapsRequired = 1
            });
            btnColorRed.GestureRecognizers.Add(new TapGestureRecognizer()
            {
                Command = new Command(ChangePaintColor),
                CommandParameter = Color.Red,
                NumberOfTapsRequired = 1
            });
            btnColorBlue.GestureRecognizers.Add(new TapGestureRecognizer()
            {
                Command = new Command(ChangePaintColor),
                CommandParameter = Color.Blue,
                NumberOfTapsRequired = 1
            });
            btnColorGreen.GestureRecognizers.Add(new TapGestureRecognizer()
            {
                Command = new Command(ChangePaintColor),
                CommandParameter = Color.Green,
                NumberOfTapsRequired = 1
            });
            btnColorBlack.GestureRecognizers.Add(new TapGestureRecognizer()
            {
                Command = new Command(ChangePaintColor),
                CommandParameter = Color.Black,
                NumberOfTapsRequired = 1
            });
            btnColorErase.GestureRecognizers.Add(new TapGestureRecognizer()
            {
                Command = new Command(EraseDraw),
                NumberOfTapsRequired = 1
            });

            btnSizePP.GestureRecognizers.Add(new TapGestureRecognizer()
            {
                Command = new Command(ChangePaintSize),
                CommandParameter = 5,
                NumberOfTapsRequired = 1
            });
            btnSizeP.GestureRecognizers.Add(new TapGestureRecognizer()
            {
                Command = new Command(ChangePaintSize),
                CommandParameter = 10,
                NumberOfTapsRequired = 1
            });
            btnSizeM.GestureRecognizers.Add(new TapGestureRecognizer()
            {
                Command = new Command(ChangePaintSize),
                CommandParameter = 20,
                NumberOfTapsRequired = 1
            });
            btnSizeG.GestureRecognizers.Add(new TapGestureRecognizer()
            {
                Command = new Command(ChangePaintSize),
                CommandParameter = 40,
                NumberOfTapsRequired = 1
            });

            btnPenSolid.GestureRecognizers.Add(new TapGestureRecognizer()
            {
                Command = new Command(ChangePenToSolid),
                CommandParameter = true,
                NumberOfTapsRequired = 1
            });
            btnPenMarker.GestureRecognizers.Add(new TapGestureRecognizer()
            {
                Command = new Command(ChangePenToSolid),
                CommandParameter = false,
                NumberOfTapsRequired = 1
            });

            // These highlights match the starting state: the 40 width and the marker pen
            // (penIsSolid false).
            btnSizeG.BackgroundColor = Color.Gray;
            btnPenMarker.BackgroundColor = Color.Gray;
        }

        private void ChangePaintColor(object color)
        {
            SoundService.Instance.Beep();
            // The new paint keeps the current width but resets the blend to SrcOver, so choosing a
            // color also leaves eraser mode.
            paint = new SKPaint
            {
                Style = SKPaintStyle.Stroke,
                StrokeCap = SKStrokeCap.Round,
                StrokeJoin = SKStrokeJoin.Round,
                BlendMode = SKBlendMode.SrcOver,

                StrokeWidth = paint.StrokeWidth
            };

            var c = ((Color)color).ToSKColor();

            if (penIsSolid)
            {
                // A solid pen is opaque, while a marker uses alpha 100 of 255 (about 39%), so
                // strokes underneath show through.
                paint.Color = c.WithAlpha(255);
            }
            else
            {
                paint.Color = c.WithAlpha(100);
            }

            SetBtnColorBackground((Color)color);
        }

        private void ChangePaintSize(object size)
        {
            SoundService.Instance.Beep();
            paint = new SKPaint
            {
                Style = SKPaintStyle.Stroke,
                StrokeCap = SKStrokeCap.Round,
                StrokeJoin = SKStrokeJoin.Round,
                // The blend is kept, so the eraser's Src blend still erases at the new width.
                BlendMode = paint.BlendMode,

                Color = paint.Color,
                StrokeWidth = paint.StrokeWidth
            };
            // The parameter arrives as a boxed int (for example 20), and Convert.ToSingle turns it
            // into 20f.
            paint.StrokeWidth = Convert.ToSingle(size);

            // A button is highlighted only when its width equals the current one; any other width
            // leaves none highlighted.
            btnSizePP.BackgroundColor = paint.StrokeWidth == 5 ? Color.Gray : Color.Transparent;
            btnSizeP.BackgroundColor = paint.StrokeWidth == 10 ? Color.Gray : Color.Transparent;
            btnSizeM.BackgroundColor = paint.StrokeWidth == 20 ? Color.Gray : Color.Transparent;
            btnSizeG.BackgroundColor = paint.StrokeWidth == 40 ? Color.Gray : Color.Transparent;
        }

        private void ChangePenToSolid(object solid)
        {
            penIsSolid = (bool)solid;
            btnPenSolid.BackgroundColor = penIsSolid ? Color.Gray : Color.Transparent;
            btnPenMarker.BackgroundColor = !penIsSolid ? Color.Gray : Color.Transparent;

            // The color is applied again so its alpha matches the newly chosen pen type; it is
            // passed at full alpha so its button stays highlighted. The eraser keeps its paint.
            if (paint.BlendMode != SKBlendMode.Src)
                ChangePaintColor(paint.Color.WithAlpha(255).ToFormsColor());
        }

        private void EraseDraw(object obj)
        {
            SoundService.Instance.Beep();
            paint = new SKPaint
            {
                Style = SKPaintStyle.Stroke,
                Color = SKColors.Blue,
                StrokeWidth = 40f,
                StrokeCap = SKStrokeCap.Round,
                StrokeJoin = SKStrokeJoin.Round
            };
            // With the Src blend, drawing transparent pixels replaces what is below rather than
            // blending over it, so the stroke clears earlier drawing in originalBitmap.
            paint.Color = SKColors.Transparent;
            paint.BlendMode = SKBlendMode.Src;
            // Transparent is the eraser's key in SetBtnColorBackground, so only the eraser button
            // is highlighted.
            SetBtnColorBackground(Color.Transparent);
        }

        /// <summary>
        /// Highlights the one button whose color equals the argument and clears the rest;
        /// Color.Transparent selects the eraser button.
        /// </summary>
        public void SetBtnColorBackground(Color color)
        {
            btnColorYellow.BackgroundColor = color == Color.Yellow ? Color.Gray : Color.Transparent;
            btnColorRed.BackgroundColor = color == Color.Red ? Color.Gray : Color.Transparent;
            btnColorBlue.BackgroundColor = color == Color.Blue ? Color.Gray : Color.Transparent;
            btnColorGreen.BackgroundColor = color == Color.Green ? Color.Gray : Color.Transparent;
            btnColorBlack.BackgroundColor = color == Color.Black ? Color.Gray : Color.Transparent;
            btnColorErase.BackgroundColor = color == Color.Transparent ? Color.Gray : Color.Transparent;
        }

        public void OpenDialog(RoadBookLine rbl)
        {
            AppSettings.HideNotesOnRoadBookViewCell = true;

            roadBookLine = rbl;

            var ls = new List<RoadBookLine> { rbl };
            // A one-item list shows the line being annotated inside the dialog.
            listRoadBook.ItemsSource = ls;

            // Flipping the flag, rather than setting it to a fixed value, always changes it,
            // whatever it was before.
            rbl.NotesChanged = !rbl.NotesChanged; //hack

            // The previous session's bitmap is released. When no file exists below, originalBitmap
            // stays null and the paint handler creates a blank one.
            if (originalBitmap != null)
            {
                originalBitmap.Dispose();
                originalBitmap = null;
            }

            string fileName = CrossSystemIO.Instance.PathCombineWithRootDir("rbk") + "/note_" + roadBookLine.RefNumber.ToString("0000") + ".png";
            if (CrossSystemIO.Instance.FileExists(fileName))
            {
                originalBitmap = SKBitmap.Decode(fileName);
            }

            // Resets the color to red at the current width and pen type, and also leaves eraser
            // mode from a previous session.
            ChangePaintColor(Color.Red);

            // Strokes from a previous session are dropped so they cannot reach the new bitmap.
            inProgressPaths = new Dictionary<long, SKPath>();
            completedPaths = new List<CompletedPath>();

            canvasView.InvalidateSurface();

            // Visibility is changed on the main thread because it updates the UI.
            Device.BeginInvokeOnMainThread(() =>
            {
                this.IsVisible = true;
            });
        }

        private void CloseDialog()
        {
            AppSettings.HideNotesOnRoadBookViewCell = false;

            roadBookLine.NotesChanged = !roadBookLine.NotesChanged; //hack

            Device.BeginInvokeOnMainThread(() =>
            {
                this.IsVisible = false;
            });

            OnCloseDialog?.Invoke(null, null);
        }

        private void BtnOk_Clicked(object sender, EventArgs e)
        {
            SoundService.Instance.Beep();

            if (!skInfo.IsEmpty)
            {
                // A fresh bitmap at the last painted canvas size receives the saved image, so the
                // file has the canvas's pixel dimensions.
                using (SKBitmap surface = new SKBitmap(skInfo.Width, skInfo.Height, false))
                {
                    using (SKCanvas canvas = new SKCanvas(surface))
                    {
                        canvas.Clear();

                        canvas.DrawBitmap(originalBitmap, 0, 0, null);

                        // Strokes still under a finger when OK is pressed are saved too, using the
                        // current paint.
                        foreach (SKPath path in inProgressPaths.Values)
                        {
                            canvas.DrawPath(path, paint);
                        }
                    }

                    using (SKImage image = SKImage.FromBitmap(surface))
                    {
                        using SKData d = image.Encode();

                        string filePath = CrossSystemIO.Instance.PathCombineWithRootDir("rbk") + "/note_" + roadBookLine.RefNumber.ToString("0000") + ".png";
                        // Any old file is deleted first, so FileCreate starts from an empty file.
                        if (CrossSystemIO.Instance.FileExists(filePath))
                        {
                            CrossSystemIO.Instance.FileDelete(filePath);
                        }

                        // Clears FFImageLoading's memory cache entry for this path, so later loads
                        // of the file read the new drawing.
                        FFImageLoading.ImageService.Instance.InvalidateCacheEntryAsync(filePath, CacheType.Memory, true).Wait();

                        using (var fs = CrossSystemIO.Instance.FileCreate(filePath))
                        {
                            var bytes = d.ToArray();
                            fs.Write(bytes, 0, bytes.Length);
                            fs.Close();
                        }
                    }
                }
            }

            // These two lines repeat what CloseDialog does, so NotesChanged flips twice on the OK
            // path.
            AppSettings.HideNotesOnRoadBookViewCell = false;

            roadBookLine.NotesChanged = !roadBookLine.NotesChanged; //hack

            CloseDialog();
        }

        private void BtnCancel_Clicked(object sender, EventArgs e)
        {
            SoundService.Instance.Beep();

            CloseDialog();
        }

        void OnTouchEffectAction(object sender, TouchActionEventArgs args)
        {
            switch (args.Type)
            {
                case TouchActionType.Pressed:
                    // A repeated press for an id that already has a path is ignored, which keeps
                    // the first path for that finger.
                    if (!inProgressPaths.ContainsKey(args.Id))
                    {
                        SKPath path = new SKPath();
                        // Touch locations are in view units, and the path needs canvas pixels.
                        path.MoveTo(ConvertToPixel(args.Location));
                        inProgressPaths.Add(args.Id, path);
                        canvasView.InvalidateSurface();
                    }
                    break;

                case TouchActionType.Moved:
                    if (inProgressPaths.ContainsKey(args.Id))
                    {
                        inProgressPaths[args.Id].LineTo(ConvertToPixel(args.Location));
                        canvasView.InvalidateSurface();
                    }
                    break;

                case TouchActionType.Released:
                    if (inProgressPaths.ContainsKey(args.Id))
                    {
                        // The path takes the paint that is current at release, and the next paint
                        // pass burns it into originalBitmap.
                        completedPaths.Add(new CompletedPath
                        {
                            Path = inProgressPaths[args.Id],
                            Paint = paint
                        });

                        inProgressPaths.Remove(args.Id);
                        canvasView.InvalidateSurface();
                    }
                    break;

                // A cancelled touch is dropped without being kept, so the stroke disappears on the
                // next paint pass.
                case TouchActionType.Cancelled:
                    if (inProgressPaths.ContainsKey(args.Id))
                    {
                        inProgressPaths.Remove(args.Id);
                        canvasView.InvalidateSurface();
                    }
                    break;
            }
        }

        /// <summary>
        /// Pairs a finished path with the paint it was drawn with, since the shared paint field may
        /// be replaced before the next paint pass.
        /// </summary>
        class CompletedPath
        {
            public SKPath Path;

            public SKPaint Paint;
        }

        void OnCanvasViewPaintSurface(object sender, SKPaintSurfaceEventArgs args)
        {
            // Stored so that BtnOk_Clicked knows the pixel size to save at.
            skInfo = args.Info;

            if (originalBitmap == null)
            {
                originalBitmap = new SKBitmap(skInfo.Width, skInfo.Height, false);
                using (SKCanvas canvas = new SKCanvas(originalBitmap))
                {
                    canvas.Clear();
                }
            }

            // Finished strokes are drawn into originalBitmap once and then the queue is cleared,
            // so later passes only draw the bitmap plus in-progress strokes. This is also what
            // lets an eraser stroke clear pixels in the bitmap.
            using (SKCanvas canvas = new SKCanvas(originalBitmap))
            {
                foreach (CompletedPath drawPath in completedPaths)
                {
                    canvas.DrawPath(drawPath.Path, drawPath.Paint);
                }

                completedPaths.Clear();
            }

            SKCanvas surface = args.Surface.Canvas;
            surface.Clear();

            surface.DrawBitmap(originalBitmap, 0, 0, null);

            // In-progress strokes are drawn on the surface only, not into the bitmap, so they take
            // effect on the bitmap only after release.
            foreach (SKPath path in inProgressPaths.Values)
            {
                surface.DrawPath(path, paint);
            }
        }

        /// <summary>
        /// Scales view units to canvas pixels. For example, with a canvas 1080 pixels wide and a
        /// view 360 units wide, X = 100 becomes 1080 × 100 / 360 = 300.
        /// </summary>
        SKPoint ConvertToPixel(Point pt)
        {
            return new SKPoint((float)(canvasView.CanvasSize.Width * pt.X / canvasView.Width),
                               (float)(canvasView.CanvasSize.Height * pt.Y / canvasView.Height));
        }
    }
}
