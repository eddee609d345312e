/*
 * Shows the current user's stored PNG signature as the background of an ink canvas, lets the user
 * draw over it, clear it, or (with Ctrl+Shift held) load a PNG file, and saves the result. Saving
 * flattens the canvas into a PNG, writes it to the local database and the in-memory current user
 * with SignatureChanged set, then uploads it when the app is online. A successful upload clears
 * SignatureChanged in both places and calls Reject. Initialize is meant to run before each
 * showing, because it resets the canvas and the Save button from the current user's state.
 */
using CalraLix.Tornedex;
using Microsoft.Win32;
using System;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.ServiceModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace CalraLix
{
    /// <summary>
    /// Interaction logic for SignatureDialog.xaml
    /// </summary>
    public partial class SignatureDialog : AURDialog
    {
        public SignatureDialog()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Reset the nurse signature and enable/disable the Save button
        /// </summary>
        public void Initialize()
        {
            App.Logger.Trace("SignatureDialog.Initialize");

            // Save starts enabled only when a locally saved signature has not yet been confirmed
            // as uploaded; a null flag counts as false.
            buttonSave.IsEnabled = App.CurrentUser.SignatureChanged.GetValueOrDefault(false);

            // Load signature from DB
            signature.Strokes.Clear();
            // The background is cleared before decoding, so a failed decode leaves an empty canvas
            // rather than the previous image.
            signature.Background = null;
            try
            {
                if (App.CurrentUser.Signature != null)
                    using (MemoryStream stream = new MemoryStream(App.CurrentUser.Signature))
                    {
                        // BitmapCacheOption.OnLoad reads all pixels now, so the image remains
                        // usable after the using block disposes the stream.
                        var decoder = new PngBitmapDecoder(stream, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.OnLoad);
                        if (decoder.Frames.Count() > 0)
                        {
                            var bitmapSource = decoder.Frames.First();
                            // Freezing makes the bitmap immutable and usable across threads before
                            // it is wrapped in a brush.
                            bitmapSource.Freeze();
                            signature.Background = new ImageBrush(bitmapSource);
                        }
                    }
            }
            catch (Exception e)
            {
                App.Logger.Trace(e, "Error reading nurse signature");
                MessageDialog.Error("Error", "An error occured when reading nurse signature", e.ToString(), MessageDialogButtons.OK);
            }
        } // Initialize

        private void ClearSignature_Click(object sender, RoutedEventArgs e)
        {
            // Only the Control and Shift bits are compared, so the file-loading mode still
            // triggers if Alt is also held.
            bool debugMode = ((Keyboard.Modifiers & (ModifierKeys.Control | ModifierKeys.Shift)) == (ModifierKeys.Control | ModifierKeys.Shift));
            if (debugMode)
            {
                OpenFileDialog dialog = new OpenFileDialog()
                {
                    Filter = "PNG files (*.png)|*.png",
                    RestoreDirectory = true
                };
                if (dialog.ShowDialog() == true)
                {
                    try
                    {
                        Stream stream = null;
                        if ((stream = dialog.OpenFile()) != null)
                            using (stream)
                            {
                                // A loaded file only replaces the background and keeps any
                                // existing strokes; this path does not enable Save, so the image
                                // can be saved only after a stroke is drawn or if Save was already
                                // enabled.
                                var decoder = new PngBitmapDecoder(stream, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.OnLoad);
                                if (decoder.Frames.Count() > 0)
                                {
                                    var bitmapSource = decoder.Frames.First();
                                    bitmapSource.Freeze();
                                    signature.Background = new ImageBrush(bitmapSource);
                                }
                            }
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show("Error: Could not read file from disk. Original error: " + ex.Message);
                    }
                }
            }
            else
            {
                signature.Strokes.Clear();
                signature.Background = null;
                // A cleared canvas cannot be saved until a new stroke is collected.
                buttonSave.IsEnabled = false;
            }
        } // ClearSignature_Click

        /// <summary>
        /// Every finished stroke enables Save, whatever the state of the stored flag.
        /// </summary>
        private void signature_StrokeCollected(object sender, InkCanvasStrokeCollectedEventArgs e)
        {
            buttonSave.IsEnabled = true;
            App.Logger.Trace("Nurse signature has been changed");
        }

        private async void SaveButton_Click(object sender, RoutedEventArgs e)
        {
            App.Logger.Trace("Save button clicked");

            this.Cursor = Cursors.Wait;

            bool isUploadedImage = false;

            // Disable Save button while uploading the image
            buttonSave.IsEnabled = false;
            buttonSave.Content = "Uploading...";
            // RenderTargetBitmap needs positive pixel sizes; with a zero size nothing is saved,
            // and Save is re-enabled at the end.
            if ((signature.ActualWidth > 0) && (signature.ActualHeight > 0))
            {
                // Save locally
                using (AURContext entities = new AURContext())
                {
                    // First requires that the current user already has a row in the local
                    // database.
                    var user = entities.Users.Where(x => x.ID == App.CurrentUser.ID).First();
                    // Get ink from InkCanvas
                    RenderTargetBitmap bitmap = new RenderTargetBitmap(
                        (int)signature.ActualWidth, (int)signature.ActualHeight, 96, 96, PixelFormats.Default);
                    bitmap.Render(signature);
                    using (MemoryStream stream = new MemoryStream())
                    {
                        var bitmapEncoder = new PngBitmapEncoder();
                        bitmapEncoder.Frames.Add(BitmapFrame.Create(bitmap));
                        bitmapEncoder.Save(stream);

                        // The local save happens before any upload, so the signature persists with
                        // SignatureChanged true, and Initialize re-enables Save next time if the
                        // upload does not succeed.
                        App.CurrentUser.Signature = stream.ToArray();
                        App.CurrentUser.SignatureChanged = true;
                        user.Signature = App.CurrentUser.Signature;
                        user.SignatureChanged = true;
                        entities.SaveChanges();
                    }

                    // Send to server
                    if (App.Current.IsOnline && (App.CurrentUser.SignatureChanged.GetValueOrDefault(false) && App.CurrentUser.Signature != null))
                    {
                        try
                        {
                            var mimeService = MimeClientFactory.Create();
                            App.Logger.Info("Sending UploadNurseImage request...");
                            UploadNurseImageResponse response = await mimeService.UploadNurseImageAsync(
                                App.AppID,
                                App.DevID,
                                App.CurrentUser.Username,
                                App.CurrentUser.Credentials,
                                App.CurrentUser.Signature,
                                "signature_" + App.CurrentUser.ID + "_" + DateTime.Now.ToString("yyyyMMddHHmmss") + ".png");
                            // Close is reached only when the call returns without throwing.
                            mimeService.Close();
                            App.Logger.Trace("Server response: " + response.UploadNurseImageResult);

                            this.Cursor = Cursors.Arrow;
                            // Only the text "Success", in any letter case, counts as an upload;
                            // any other reply is shown in a warning and leaves the flag set.
                            if (response.UploadNurseImageResult.Equals("Success", StringComparison.OrdinalIgnoreCase))
                            {
                                App.CurrentUser.SignatureChanged = false;
                                user.SignatureChanged = false;
                                entities.SaveChanges();
                                isUploadedImage = true;
                            }
                            else
                            {
                                MessageDialog.Warning("Warning", "An error occurred while uploading the signature.", response.UploadNurseImageResult, MessageDialogButtons.OK);
                            }
                        }
                        catch (TimeoutException timeoutError)
                        {
                            App.Logger.Trace(timeoutError, "Timeout error sending UploadNurseImage request.");
                            // Timeouts and communication failures switch the whole app into
                            // offline mode, while the generic catch below leaves IsOnline
                            // unchanged.
                            App.Current.IsOnline = false;
                            MessageDialog.Warning("Warning",
                                "An error occurred while connecting to the MiME server." + Environment.NewLine + "The application will continue in offline mode.",
                                timeoutError.ToString(), MessageDialogButtons.OK);
                        }
                        catch (CommunicationException serviceError)
                        {
                            App.Logger.Trace(serviceError, "Communication error sending UploadNurseImage request.");
                            App.Current.IsOnline = false;
                            MessageDialog.Warning("Warning",
                                "An error occurred while connecting to the MiME server." + Environment.NewLine + "The application will continue in offline mode.",
                                serviceError.ToString(), MessageDialogButtons.OK);
                        }
                        catch (Exception ex)
                        {
                            App.Logger.Trace(ex, "Error sending UploadNurseImage request");
                            MessageDialog.Error("Error", "An error occured while synchronizing with the MiME server", ex.ToString(), MessageDialogButtons.OK);
                        }
                    }
                }
            }

            buttonSave.Content = "Save";
            // After a successful upload Save stays disabled; in every other outcome it is
            // re-enabled so the user can try again.
            buttonSave.IsEnabled = !isUploadedImage;
            this.Cursor = Cursors.Arrow;

            // Reject is called only after a confirmed upload; otherwise the dialog stays open.
            if (isUploadedImage)
                Reject();
        } // SaveButton_Click

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            // Cancel changes neither the stored signature nor its SignatureChanged flag.
            Reject();
        }
    }
}
