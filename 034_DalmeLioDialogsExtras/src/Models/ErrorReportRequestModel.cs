/*
 * Holds the user's error description and optional log text, serialized together as one error
 * report.
 */
namespace DalmeLio.Dialogs.Extras.Models {
	public class ErrorReportRequestModel {
		private string text;
		private string log;

		public ErrorReportRequestModel() {
		}

		public string Text {
			get => text;
			set => text = value;
		}

		public string Log {
			get => log;
			set => log = value;
		}
	}
}
