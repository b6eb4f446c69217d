/*
 * Shows an image editor web page in a dialog, loads the target file into it, and writes the edited
 * canvas back to that file on save. AppFactory accepts files by lowercase extension. App builds
 * the page variables, the image URL and type, and decodes the saved data. AppViewModel connects
 * the browser to the dialog control and calls App.LoadImage on frame load, guarded by _isLoaded.
 * That flag is cleared on a language change and on a confirmed refresh, so the next frame load
 * pushes the image again. One specific console message from the page marks the file modified.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using DalmeLio.Apps;
using DalmeLio.Apps.ViewModels;
using DalmeLio.Core.Misc;
using DalmeLio.Core.Models;
using static DalmeLio.Core.Misc.ObfManager;
using NeatView.Misc;

// TuiImageEditor - DalmeLio プラグイン用 TOAST UI Image Editor アプリ
namespace TuiImageEditor
{
    /// <summary>
    /// アプリケーションの本体。TOAST UI Image Editor (tui.image-editor) を使って
    /// 対象ファイルの画像を編集する LocalWebApp である。
    /// </summary>
    public class App : LocalWebApp
    {
        /// <summary>
        /// Keys handed to WebAppLocale.BuildJson when GetVars builds the locale variable for the
        /// page.
        /// </summary>
        private static readonly string[] STRINGS = {
            "app/overwrite_confirmation_title", // 上書き確認のタイトル
            "app/overwrite_confirmation", // 上書きの確認メッセージ
            "app/no_unsaved_changes", // 未保存の変更がないことを伝えるメッセージ
            "app/save_failed", // API で保存に失敗した際のメッセージ
            "toolbar/load", // ツールバー文言
            "toolbar/undo", // ツールバー文言
            "toolbar/redo", // ツールバー文言
            "toolbar/reset", // ツールバー文言
            "toolbar/save", // ツールバー文言
            "menu/crop", // メニュー項目
            "menu/flip", // メニュー項目
            "menu/rotate", // メニュー項目
            "menu/draw", // メニュー項目
            "menu/shape", // メニュー項目
            "menu/icon", // メニュー項目
            "menu/text", // メニュー項目
            "menu/mask", // メニュー項目
            "menu/filter", // メニュー項目
            "cropper/crop", // メニュー項目
            "dashbar/preset", // プリセット
            "dashbar/aspect_ratio", // アスペクト比
            "dashbar/swap", // 入れ替え
            "flip/flip_x", // 左右反転
            "flip/flip_y", // 上下反転
            "flip/reset", // フリップのリセット
            "rotate/clockwise", // 時計回りに90度回転
            "rotate/clockwise_ratio", // 時計回りに回転（度数指定）
            "rotate/counterclockwise", // 反時計回りに90度回転
            "rotate/counterclockwise_ratio", // 反時計回りに回転（度数指定）
            "draw/free", // 自由形式
            "draw/line", // 直線
            "draw/arrow", // 矢印線
            "draw/rectangle", // 矩形線
            "draw/circle", // 楕円線
            "draw/triangle", // 三角線
            "draw/change_stroke_style", // 線スタイル
            "icon/custom", // カスタムアイコン
            "text/add_text", // テキスト追加メッセージ
            "text/text_color", // テキスト色
            "text/text_size", // テキストサイズ
            "text/bold", // 太字
            "text/italic", // 斜体
            "text/underline", // 下線
            "text/left", // テキスト左寄せ
            "text/center", // テキスト中央寄せ
            "text/right", // テキスト右寄せ
            "text/multiple", // テキスト複数行
            "mask/load", // マスク画像読み込み
            "filter/blur", // ぼかし
            "filter/brightness", // 明るさ
            "filter/color_filter", // カラーフィルター
            "filter/colorize", // 色付け
            "filter/contrast", // コントラスト
            "filter/emboss", // エンボス
            "filter/gamma", // ガンマ補正
            "filter/hue", // 色相
            "filter/invert", // 反転
            "filter/noise", // ホワイトノイズ
            "filter/pixelate", // ピクセレート
            "filter/removeWhite", // 白除去
            "filter/sepia", // セピア
            "filter/sharpen", // シャープ
            "filter/threshold", // しきい値
            "filter/vignetting", // ビネット
            "filter/apply", // フィルター適用
            "back_button/back", // 一つ前のメニュー
            "help/draw", // 線の色と太さ設定
            "help/flip", // SHIFT キーで上下反転
            "help/icon_cross", // しっかりとアイコン内でドラッグしてください
            "help/icon_path", // しっかりとアイコン内でクリックしてください
            "help/icon_star", // しっかりとアイコン内でドラッグしてください
            "help/icon", // アイコンカラー設定
            "help/mask", // 読み込む画像のサイズがキャンバスより大きい場合は拡大、小さい場合は縮小されます
            "help/rotate", // 回転角度入力かホイールで回転
            "help/shape", // 図形の色と線の太さ設定
            "help/text", // 文字の色とサイズ設定
        };

        public override string DisplayName => Text(369500712); // TOAST UI Image Editor

        public override bool RequireFullDialog => true;

        /// <summary>
        /// Returns false for every file, so this app is never chosen as the default.
        /// </summary>
        public override bool IsDefault(FileEntryBase file) => false;

        protected override Type ViewModelType => typeof(AppViewModel);

        /// <summary>
        /// 対象ファイルの画像を読み込ませる (api-loadImageFromURL)。
        /// Web ブラウザの Frame 読み込み完了時に一度だけ呼ばれる。
        /// </summary>
        public void LoadImage()
        {
            // The file name goes through UpperCaseUrlEncode before being appended after BaseUrl
            // and a fixed path segment.
            var url = BaseUrl + Text(369500684) + StringExtenders.UpperCaseUrlEncode(File.Name);
            var type = GetImageType(File.Extension);
            // The URL and image type are the two arguments of the page function; an exception here
            // reaches OnWebBrowserFrameLoadEnd, which swallows it and leaves _isLoaded false.
            CallJsFunction(Text(369500664), new[] { url, type });
        }

        protected override TemplateFileType GetTemplateFileType(string extension)
        {
            // Every extension gets the external template; the argument is not consulted.
            return TemplateFileType.EXTERNAL;
        }

        protected override Dictionary<string, string> GetVars(FileEntryBase file)
        {
            // Only a file whose name matches this fixed value gets the theme and locale variables;
            // all others use the base variables. The theme value is read from
            // AppSkin.Current.IsDark each time the variables are built.
            if (file.Name == Text(369500546)) {
                return new Dictionary<string, string> {
                    { Text(369500531), NeatView.Misc.AppSkin.Current.IsDark ? Text(369500491) : Text(369500511) },
                    { Text(369500502), WebAppLocale.BuildJson(Text(369500611), STRINGS) },
                };
            }

            return base.GetVars(file);
        }

        protected override async Task OnSaving()
        {
            // 保存前にキャンバスの画像を取得し、base64 で受け取る
            string base64 = await EvaluateScript(Text(369500648));

            // A null or empty result skips writing and leaves the file untouched.
            if (!string.IsNullOrEmpty(base64)) {
                // result: 'data:image/png;base64,xxxx'
                int comma = base64.IndexOf(',');

                // Only the payload after the first comma is decoded; for
                // "data:image/png;base64,AAAA" the comma is at index 21 and "AAAA" is decoded.
                // Without a comma nothing is written.
                if (comma >= 0) {
                    // Convert.FromBase64String throws FormatException on a malformed payload, and
                    // that exception leaves OnSaving before anything is written.
                    byte[] bytes = Convert.FromBase64String(base64.Substring(comma + 1));
                    // File.ID serves as the disk path that gets overwritten.
                    var path = File.ID;

                    // WriteAllBytes replaces the whole file with the decoded bytes, whatever the
                    // file's extension.
                    System.IO.File.WriteAllBytes(path, bytes);

                    // サイズを更新
                    File.Size = new FileInfo(path).Length;
                }
            }
        }

        /// <summary>
        /// 拡張子から tui.image-editor の loadImageFromURL に渡す imageType を得る。
        /// </summary>
        private static string GetImageType(string extension)
        {
            // Lowercasing makes the checks case-insensitive; the null-conditional keeps a null
            // extension from throwing.
            string ext = extension?.ToLowerInvariant();

            // The first two extensions share one type, and the last two below share another.
            if (ext == Text(369500663)) return Text(369500582);
            if (ext == Text(369500618)) return Text(369500582);
            if (ext == Text(369500597)) return Text(369500599);
            if (ext == Text(369500673)) return Text(369500651);
            if (ext == Text(369500684)) return Text(369500636);
            if (ext == Text(369500691)) return Text(369500656);
            if (ext == Text(369500708)) return Text(369500656);
            // Any extension not listed falls back to this value; the extension CanOpen checks
            // first has no case here, so it gets this fallback.
            return Text(369500568);
        }
    }

    /// <summary>
    /// プラグインを登録するためのエントリ
    /// </summary>
    public class AppFactory : AppFactoryBase
    {
        public override bool IsForWin10OrLater => true;

        public override bool CanOpen(FileEntryBase file, OpenType openType)
        {
            // A null file or extension yields null here instead of throwing.
            string ext = file?.Extension?.ToLowerInvariant();

            // The accepted extensions are the seven GetImageType checks plus one more; a format
            // added in one place needs the other updated too.
            return ext == Text(369500569) ||
                ext == Text(369500663) ||
                ext == Text(369500618) ||
                ext == Text(369500597) ||
                ext == Text(369500673) ||
                ext == Text(369500684) ||
                ext == Text(369500691) ||
                ext == Text(369500708);
        }
    }

    /// <summary>
    /// ViewModel
    /// </summary>
    public class AppViewModel : WebAppViewModel
    {
        /// <summary>
        /// Set by a direct cast in the constructor, so a WebApp that is not an App throws
        /// InvalidCastException there.
        /// </summary>
        private readonly App _app;
        /// <summary>
        /// True once LoadImage has returned without throwing for the current page; it stops
        /// repeated frame loads from reloading the image.
        /// </summary>
        private bool _isLoaded;

        public AppViewModel(DalmeLio.Apps.WebApp app) : base(app)
        {
            _app = (App)app;
        }

        public override Type DialogControl => typeof(TuiImageEditor);

        protected override Task OnLoaded()
        {
            // If the dialog control is not a TuiImageEditor, null is passed.
            SetWebBrowser((Control as TuiImageEditor)?.RootGrid);
            TrackLanguage();
            return Task.CompletedTask;
        }

        protected override void OnLanguageChanged()
        {
            // Cleared before base handling so the next frame load calls LoadImage again.
            _isLoaded = false;
            base.OnLanguageChanged();
        }

        protected override void OnConsoleMessage(string msg)
        {
            // Only an exact match marks the file modified. RaiseFileModified goes through
            // GuiUtils.Invoke instead of running directly inside the console callback.
            if (msg == Text(369500672)) {
                GuiUtils.Invoke(new Action(RaiseFileModified), true);
            }
        }

        protected override Task OnClosing(System.ComponentModel.CancelEventArgs args)
        {
            // do nothing

            return base.OnClosing(args);
        }

        protected override void OnWebBrowserFrameLoadEnd(string url)
        {
            if (_isLoaded) {
                // 既に LoadImage 済みならスキップ
                return;
            }

            // Any exception from LoadImage is discarded and _isLoaded stays false, so a later
            // frame load tries again.
            try {
                _app.LoadImage();
                _isLoaded = true;
            } catch (Exception) {
                // do nothing
            }
        }

        protected override async void OnRefresh()
        {
            // If discarding unsaved changes is declined, neither the flag nor the page changes. On
            // confirmation the flag is cleared so the refreshed page receives the image again.
            if (await ConfirmDiscardUnsavedChanges()) {
                _isLoaded = false;
                base.OnRefresh();
            }
        }
    }
}
