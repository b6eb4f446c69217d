/*
 * Wraps one file entry for a track list. Name, ID, account ID, size and the entry itself are read
 * straight from the entry, while Index, IsCurrent and IsPlaying are list state held here. Only
 * those three raise change notifications, and only when the new value differs, so setting the same
 * value again triggers no binding update.
 */
using DalmeLio.Core.Models;
using GalaSoft.MvvmLight;
using System;

namespace MusicPlayer.ViewModels
{
    /// <summary>
    /// 音楽トラックのビューモデル
    /// </summary>
    public class TrackViewModel : ViewModelBase
    {
        private readonly FileEntryBase _entryBase;
        private int _index;
        private bool _isCurrent;
        private bool _isPlaying;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="entryBase">ファイル・ディレクトリエントリ情報</param>
        public TrackViewModel(FileEntryBase entryBase)
        {
            // A null entry is accepted here, but then every pass-through property throws when
            // read.
            _entryBase = entryBase;
        }

        /// <summary>
        /// モデル
        /// </summary>
        public FileEntryBase Model => _entryBase;

        /// <summary>
        /// ファイル名
        /// </summary>
        public string Name => _entryBase.Name;

        /// <summary>
        /// ID
        /// </summary>
        public string ID => _entryBase.ID;

        /// <summary>
        /// アカウントID
        /// </summary>
        public int AccountId => _entryBase.AccountId;

        /// <summary>
        /// ファイルサイズ
        /// </summary>
        public long Size => _entryBase.Size;

        /// <summary>
        /// インデックス
        /// </summary>
        public int Index
        {
            get => _index;
            set
            {
                if (value == _index) return;
                _index = value;
                RaisePropertyChanged(() => Index);
            }
        }

        /// <summary>
        /// 現在のトラックかどうか
        /// </summary>
        public bool IsCurrent
        {
            get => _isCurrent;
            set
            {
                if (value == _isCurrent) return;
                _isCurrent = value;
                RaisePropertyChanged(() => IsCurrent);
            }
        }

        /// <summary>
        /// 再生中かどうか
        /// </summary>
        public bool IsPlaying
        {
            get => _isPlaying;
            set
            {
                if (value == _isPlaying) return;
                _isPlaying = value;
                RaisePropertyChanged(() => IsPlaying);
            }
        }
    }
}
