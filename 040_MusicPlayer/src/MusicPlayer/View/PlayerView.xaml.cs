/*
 * Sets up the player screen. The data context is a PlayerViewModel built up through
 * ContainerExtensions.BuildUp, and a PlayerResource is registered as "EqualizerAnimation" before
 * InitializeComponent loads the markup. The view is also made focusable. OnInitialized queues a
 * Focus call at Loaded priority, so focus is taken once loading has progressed rather than while
 * the element is still being initialised.
 */
using DalmeLio.Core.Misc;
using GalaSoft.MvvmLight;
using System;
using System.Windows;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using static DalmeLio.Core.Misc.ContainerExtensions;

namespace MusicPlayer.View
{
    /// <summary>
    /// オーディオプレイヤー画面
    /// </summary>
    public partial class PlayerView
    {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="app">アプリケーション情報</param>
        public PlayerView(App app)
        {
            // DataContextの設定
            this.DataContext = ContainerExtensions.BuildUp(new PlayerViewModel(app, this), false);

            // リソースの設定
            this.Resources.Add("EqualizerAnimation", new PlayerResource(this));

            // キーボード入力を受け取るためにフォーカス設定
            this.Focusable = true;

            // 初期化
            this.InitializeComponent();
        }

        /// <summary>
        /// 初期化
        /// </summary>
        /// <param name="e">イベント詳細</param>
        protected override void OnInitialized(EventArgs e)
        {
            // 画面全体でキーボードを有効にするためにフォーカス設定
            this.Dispatcher.BeginInvoke(new Action(() => this.Focus()), DispatcherPriority.Loaded);
            base.OnInitialized(e);
        }
    }
}
