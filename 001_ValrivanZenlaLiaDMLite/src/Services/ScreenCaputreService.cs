/*
 * Drives an interactive screen capture for a browser request and sends the result back to that
 * browser through MvvmLight messages. ScreenCaptureRequest records the request and starts the
 * capture control on the UI thread. The control's captured, cancelled and saving events all read
 * that one recorded request, so only the most recent request is answered. A capture becomes a
 * Base64 image, plus an optional PNG thumbnail, which the JS generator wraps in a script sent as
 * an ExecBrowserJsMessage to the request's BrowserId. Each event handler also sends an
 * ActiveWindowMessage for that browser, and failures are logged and pushed to the HTTP error
 * service instead of being thrown.
 */
using System;
using System.Windows;
using System.Windows.Media.Imaging;

using GalaSoft.MvvmLight.Threading;
using GalaSoft.MvvmLight.Messaging;

using Valrivan.ZenlaLia.Controls.ScreenCapture;
using Valrivan.ZenlaLia.DM_Lite.Providers;
using Valrivan.ZenlaLia.DM_Lite.Models.Messages;
using Valrivan.ZenlaLia.Utils.Helpers;
using Valrivan.ZenlaLia.DM_Lite.Views;

namespace Valrivan.ZenlaLia.DM_Lite.Services
{
    public class ScreenCaputreService
    {

        #region Members

        private readonly LoggerAdapter _logger = new LoggerAdapter(log4net.LogManager.GetLogger(typeof(ScreenCaputreService)));

        private readonly HttpService _httpService = HttpService.Instance;

        private readonly JsFuncGeneratorService _jsFuncGeneratorService = JsFuncGeneratorService.Instance;

        /// <summary>
        /// One capture control is shared by all requests; its events are wired once in the
        /// constructor, so handlers never pile up across requests.
        /// </summary>
        private readonly ScreenCaputre _screenCapture = new ScreenCaputre();

        /// <summary>
        /// Created eagerly when the type is first used, so the event wiring in the constructor runs
        /// exactly once for the process.
        /// </summary>
        private static ScreenCaputreService _instance = new
                                                                       ScreenCaputreService();
        /// <summary>
        /// Only the latest request is kept: a new request replaces it before the previous capture
        /// has reported, and every event handler reads this field.
        /// </summary>
        private ScreenCaptureRequestMessage _latestScreenCaptureRequestMessage;
        #endregion

        #region ctor

        private ScreenCaputreService()
        {
            //截图完成后的执行回调
            _screenCapture.ScreenCaputred += ScreenCapture_ScreenCaputred;
            _screenCapture.ScreenCaputreCancelled += ScreenCapture_ScreenCaputreCancelled;
            _screenCapture.ScreenSaving += ScreenCapture_ScreenSaving;
        }

        #endregion

        #region Public Properties

        public static ScreenCaputreService Instance
        {
            get
            {
                return _instance;
            }
        }
        #endregion

        #region Public Methods

        public void ScreenCaptureRequest(ScreenCaptureRequestMessage message)
        {
            // The capture control is a UI element, so the whole request runs on the dispatcher;
            // the helper runs it inline when already on the UI thread, otherwise queues it.
            DispatcherHelper.CheckBeginInvokeOnUI(() =>
            {
                try
                {
                    _logger.LogMethodEnter();
                    // Stored before starting the capture so the field is set by the time any
                    // capture event fires.
                    _latestScreenCaptureRequestMessage = message;

                    _screenCapture.StartCaputre(30);
                }
                catch (Exception ex)
                {
                    _logger.LogMethodException(ex);
                    // Errors are reported and swallowed; the caller gets no signal that the
                    // capture failed to start.
                    _httpService.PushError(ex, "ScreenCaptureRequest", true);
                }
                finally
                {
                    _logger.LogMethodExit();
                }
            });
        }
        #endregion
        /// <summary>
        /// 截图取消，发送active窗口消息
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ScreenCapture_ScreenCaputreCancelled(object sender, EventArgs e)
        {
            // With no recorded request or no BrowserId there is no window to reactivate, so the
            // cancel is ignored.
            if (_latestScreenCaptureRequestMessage != null && !String.IsNullOrEmpty(_latestScreenCaptureRequestMessage.BrowserId))
            {
                var message = new ActiveWindowMessage(_latestScreenCaptureRequestMessage.BrowserId);
                Messenger.Default.Send(message);
            }
        }
        /// <summary>
        /// 截图成功后，回传截图及缩略图
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ScreenCapture_ScreenCaputred(object sender, ScreenCaputredEventArgs e)
        {
            if (_latestScreenCaptureRequestMessage != null && !String.IsNullOrEmpty(_latestScreenCaptureRequestMessage.BrowserId))
            {
                var message = new ActiveWindowMessage(_latestScreenCaptureRequestMessage.BrowserId);
                // The browser window is reactivated first, and the encoding and JS call are then
                // queued on the UI thread instead of running inside the event handler.
                Messenger.Default.Send(message);

                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                {
                    SaveScreenCaptureToTempAndPassThumb(e.Bmp, _latestScreenCaptureRequestMessage);
                });
            }
        }
        /// <summary>
        /// 将截图转为Base64并回传截图及缩略图
        /// </summary>
        /// <param name="image">screeen capture bitmap</param>
        private void SaveScreenCaptureToTempAndPassThumb(BitmapSource image, ScreenCaptureRequestMessage message)
        {
            try
            {
                _logger.LogMethodEnter();

                // Checked again here because the method receives the field's value at the time it
                // runs, not when the handler queued it; it also rejects whitespace-only ids, which
                // the handlers let through.
                if (message == null)
                {
                    _logger.Log.WarnFormat("_latestScreenCaptureRequestMessage is empty");
                    return;
                }
                if (string.IsNullOrWhiteSpace(message.BrowserId))
                {
                    _logger.Log.WarnFormat("_latestScreenCaptureRequestMessage.BrowserId is empty");
                    return;
                }

                String base64ScreenCapture=string.Empty;
                String base64Thumb=string.Empty;

                base64ScreenCapture = ToImageBase64(image);

                // ToImageBase64 returns an empty string instead of throwing, so an empty result is
                // the failure signal; throwing here skips the JS call and lands in the catch
                // below.
                if (string.IsNullOrWhiteSpace(base64ScreenCapture))
                {
                    throw new Exception("convert to base64ScreenCapture failed");
                }

                // Without HasThumb the thumbnail stays an empty string and is passed to the JS
                // generator as such.
                if (message.HasThumb)
                {
                    base64Thumb = ToThumbBase64(image, message.ThumbMaxWidth, message.ThumbMaxHeight);
                    if (string.IsNullOrWhiteSpace(base64Thumb))
                    {
                        throw new Exception("Convert to base64Thumb failed");
                    }
                }

                //Exec JS
                string js = _jsFuncGeneratorService.ScreenCaptureResponse(message.RequestId, base64ScreenCapture, base64Thumb);
                // The script runs in the browser identified by BrowserId, which gets the RequestId
                // back so it can match the response to its request.
                var bMessage = new ExecBrowserJsMessage(message.BrowserId, js);
                Messenger.Default.Send(bMessage);

            }
            catch (Exception ex)
            {
                _logger.LogMethodException(ex);
                _httpService.PushError(ex, "SaveScreenCaptureToTempAndPassThumbToIM", true);
            }
            finally
            {
                _logger.LogMethodExit();
            }
        }
        private void ScreenCapture_ScreenSaving(object sender, ScreenCaputredEventArgs e)
        {
            // The saving event writes the image to a user-chosen file and does not send anything
            // back to the browser.
            if (_latestScreenCaptureRequestMessage != null && !String.IsNullOrEmpty(_latestScreenCaptureRequestMessage.BrowserId))
            {
                SaveImageToLocal(e.Bmp);
                var message = new ActiveWindowMessage(_latestScreenCaptureRequestMessage.BrowserId);
                Messenger.Default.Send(message);
            }
        }
        private string ToImageBase64(BitmapSource image)
        {
            string base64str = string.Empty;
            try
            {
                _logger.LogMethodEnter();
                // Failure yields an empty string, which SaveScreenCaptureToTempAndPassThumb turns
                // into an exception.
                base64str = Convert.ToBase64String(ImageHelper.GetImageByteArray(image));
                return base64str;
            }
            catch (Exception ex)
            {
                _logger.LogMethodException(ex);
                _httpService.PushError(ex, "ToThumbImageBase64", true);
                return base64str;
            }
            finally
            {
                _logger.LogMethodExit();
            }

        }
        /// <summary>
        /// Produces a downscaled PNG as Base64, or an empty string on any failure, which the caller
        /// treats as an error.
        /// </summary>
        private string ToThumbBase64(BitmapSource image, double maxWidth, double maxHeight)
        {
            string base64 = string.Empty;
            try
            {
                _logger.LogMethodEnter();
                _logger.Log.InfoFormat("maxWidth: {0}", maxWidth);
                _logger.Log.InfoFormat("maxHeight: {0}", maxHeight);

                // The source size comes from BitmapSource.Width/Height, which WPF gives in
                // device-independent units; only the second and third tuple items are used as the
                // target width and height.
                var size = ImageHelper.GetDecodePixelWidthAndHeight(image.Width, image.Height, maxWidth, maxHeight);
                var decodeWidth = size.Item2;
                var decodeHeight = size.Item3;

                // The WPF bitmap is converted to a GDI+ bitmap for resizing; both bitmaps are
                // disposed on leaving the block, after the PNG string has been produced.
                using (System.Drawing.Bitmap bmpResource = ImageHelper.WpfBitmapSourceToBitmap(image))
                using (System.Drawing.Bitmap resized = ImageHelper.ResizeImage(bmpResource, decodeWidth, decodeHeight))
                {
                    base64 = ImageHelper.BitmapToPngBase64(resized);
                    return base64;
                }
            }
            catch (Exception ex)
            {
                _logger.LogMethodException(ex);
                _httpService.PushError(ex, "ToThumbBase64", true);
                return base64;
            }
            finally
            {
                _logger.LogMethodExit();
            }
        }
        /// <summary>
        /// Shows a save dialog and encodes the capture in the format matching the chosen filter;
        /// cancelling the dialog writes nothing.
        /// </summary>
        private void SaveImageToLocal(BitmapSource bitmap)
        {
            try
            {
                _logger.LogMethodEnter();
                Size size = new Size(bitmap.Width, bitmap.Height);
                Microsoft.Win32.SaveFileDialog df = new Microsoft.Win32.SaveFileDialog();
                df.Filter = "PNG Image|*.png|JPeg Image|*.jpg|Gif Image|*.gif";
                df.Title = "保存截图";
                if (df.ShowDialog() == true)
                {
                    // FileMode.Create truncates an existing file of the same name before the
                    // encoder writes to it.
                    using (System.IO.FileStream fstream = new System.IO.FileStream(df.FileName, System.IO.FileMode.Create, System.IO.FileAccess.ReadWrite))
                    {

                        // FilterIndex is 1-based and follows the order of the Filter string: 1 is
                        // PNG, 2 is JPEG, 3 is GIF.
                        switch (df.FilterIndex)
                        {
                            case 1:
                                PngBitmapEncoder pbEncoder = new PngBitmapEncoder();
                                pbEncoder.Frames.Add(BitmapFrame.Create(bitmap));
                                pbEncoder.Save(fstream);
                                break;
                            case 2:
                                JpegBitmapEncoder jbEncoder = new JpegBitmapEncoder();
                                jbEncoder.Frames.Add(BitmapFrame.Create(bitmap));
                                jbEncoder.Save(fstream);
                                break;
                            case 3:
                                GifBitmapEncoder gbEncoder = new GifBitmapEncoder();
                                gbEncoder.Frames.Add(BitmapFrame.Create(bitmap));
                                gbEncoder.Save(fstream);
                                break;
                            default:
                                break;
                        }

                    }
                } 
            }
            catch (Exception ex)
            {
                _logger.LogMethodException(ex);
                _httpService.PushError(ex, "SaveImageToLocal", true);
            }
            finally
            {
                _logger.LogMethodExit();
            }
        }
    }
}
