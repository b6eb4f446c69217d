/*
 * Pairs a text with one of three kinds. The Is flags each test one kind, the As factories build a
 * message of that kind, and ToString returns the bare text.
 */
namespace NeatView.ViewModels
{
    public enum UiMessageKind
    {
        Info,
        Warning,
        Error,
    }

    /// <summary>A message shown in a dialog (validation errors, warnings, notes).</summary>
    public sealed class UiMessage
    {
        public UiMessage(UiMessageKind kind, string text)
        {
            Kind = kind;
            Text = text;
        }

        public UiMessageKind Kind { get; }

        public string Text { get; }

        /// <summary>
        /// For each declared kind, exactly one of these three flags is true.
        /// </summary>
        public bool IsError => Kind == UiMessageKind.Error;

        public bool IsWarning => Kind == UiMessageKind.Warning;

        public bool IsInfo => Kind == UiMessageKind.Info;

        public static UiMessage AsError(string text) => new UiMessage(UiMessageKind.Error, text);

        public static UiMessage AsWarning(string text) => new UiMessage(UiMessageKind.Warning, text);

        public static UiMessage AsInfo(string text) => new UiMessage(UiMessageKind.Info, text);

        public override string ToString() => Text;
    }
}
