/*
 * Serves the local HTTP callback for the add-account dialog. A GET on /save passes the raw query
 * string to OnOauthResponseReceived subscribers through GuiUtils.Invoke. It then answers with an
 * embedded HTML page that shows localized success or failure text. One shared instance is exposed
 * through Instance, and the event keeps its handlers in a private delegate field.
 */
using RalroRel.HttpServer;
using System;
using System.Net;
using System.Reflection;
using System.Threading.Tasks;
using DalmeLio.Core.Base;
using DalmeLio.Core.Localization;
using DalmeLio.Core.Misc;
using NeatView.Misc;

namespace DalmeLio.Dialogs.Misc
{
	/// <summary>
	/// Http controller/handler dedicated for (cloud) account add dialog
	/// </summary>
	public sealed class AddAccountHttpHandler : IHttpController
	{
		private static AddAccountHttpHandler _instance;
		private EventHandler<string> _onReqRecv;

		#region Constructors

		private AddAccountHttpHandler() { }

		#endregion Constructors


		#region Properties

		public string HttpRequestHandlerId => "AddAccount";

		#endregion Properties

		#region Methods

		/// <summary>
		/// Request errors are accepted and ignored, and the returned task is already complete.
		/// </summary>
		public Task LogRequestError(Exception exception) { return Task.CompletedTask; }

		#endregion Methods

		#region Events

		public event EventHandler<string> OnOauthResponseReceived { add { _onReqRecv += value; } remove { _onReqRecv -= value; } }

		#endregion Events

		#region public API

		/// <summary>
		/// Expose single instance of this class so it can be added
		/// </summary>
		public static AddAccountHttpHandler Instance => _instance ?? (_instance = new AddAccountHttpHandler());

		#endregion public API

		#region Private stuff

		[HttpMethodAttribute("GET", "/save")]
		public Task OnSave(HttpRequestArgs args)
		{
			RaiseEvent();

			var query = args.Request.QueryString;

			SetValues(query);

			// The success page is shown when the query has an account id, access token or code and
			// no error; otherwise the failure page is shown.
			args.Response.WriteString(GetPageHtml(IsTokenResp(query)), "text/html");

			return Task.CompletedTask;
		}

		static bool IsTokenResp(string query)
		{
			if (string.IsNullOrEmpty(query))
				return false;
			// An error parameter wins, so a query with both error and code counts as failed.
			if (!string.IsNullOrEmpty(CommonHelper.GetValueFromQueryString(query, "error")))
				return false;

			return !string.IsNullOrEmpty(CommonHelper.GetValueFromQueryString(query, "src_account_id")) ||
					!string.IsNullOrEmpty(CommonHelper.GetValueFromQueryString(query, "access_token")) ||
					!string.IsNullOrEmpty(CommonHelper.GetValueFromQueryString(query, "code"));
		}

		/// <summary>
		/// Load and set up html response
		/// </summary>
		string GetPageHtml(bool hasQuery)
		{
			// The template is an embedded text resource of this assembly, and its brace
			// placeholders are replaced below.
			var response = CommonHelper.GetTextResource("addClientResponsePage.html", GetType().Assembly);
			var brand = ServiceEndpoints.BrandName;
			var statusPfx = hasQuery ? "AccountAddPage.RedirectionSuccess" : "AccountAddPage.RedirectionFail";

			return response
				.Replace("{LangCode}", string.IsNullOrEmpty(Loc.Current.CurrentLanguage) ? "en" : Loc.Current.CurrentLanguage)

				.Replace("{Icon}", hasQuery ? "&#xE930;" : "&#xE8B8")

				.Replace("{TitleText}", WebUtility.HtmlEncode(Loc.Get(statusPfx + ".Title", brand)))
				.Replace("{ResultText}", WebUtility.HtmlEncode(Loc.Get(statusPfx + ".LabelResult", brand)))
				.Replace("{AppText}"   , WebUtility.HtmlEncode(Loc.Get(statusPfx + ".LabelApp", brand)));
		}

		void RaiseEvent()
		{
			try
			{
				// Any exception from this GUI call is swallowed, so the request still gets its
				// page.
				GuiUtils.Invoke(() => { }, true);
			}
			catch (Exception)
			{
			}
		}

		void SetValues(string query)
		{
			// The query is passed unparsed, and nothing happens when there are no subscribers.
			GuiUtils.Invoke(() => { _onReqRecv?.Invoke(this, query); }, true);
		}

		#endregion Private stuff
	}

}
