/*
 * Holds the models for the login, error and logout forms, which all carry an application type, and
 * a generic control that builds the form markup and hands its model to client script. During init
 * the control copies its ApplicationType into the model, points the back link at the
 * forms-authentication default URL and adds a wrapper div. That div holds the panel, which is an
 * HtmlForm with the logo row, and then the version row. Before render the model is serialized to
 * JSON and emitted as a global `model` variable for page script.
 */
using IxbeDor.Insight.Common.JsonConverters;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using Newtonsoft.Json;

namespace Insight.DashboardSystem
{
	public class LoginControlModel : BaseAuthFormModel
	{
		public bool? EnforcePasswordPolicy { get; set; }

		public bool LoggingFailed { get; set; }

		public bool ChangePassword { get; set; }

		public bool PasswordExpired { get; set; }

		public bool ChangePasswordMode
		{
			// True when either flag is set, so an expired password with ChangePassword false still
			// opens change mode.
			get { return ChangePassword || PasswordExpired; }
		}
	}

	public class ErrorFormModel : BaseAuthFormModel
	{
		public bool HtmlNotSupported { get; set; }
		public bool UserRightsException { get; set; }
		public bool? LicenseError { get; set; }
		public bool IsSessionExpired { get; set; }
		public string Error { get; set; }
	}

	public class LogoutFormModel : BaseAuthFormModel
	{
		public bool IsSessionExpired { get; set; }
		public string Error { get; set; }
	}

	public class BaseAuthFormModel
	{
		public EApplicationType ApplicationType { get; set; }
	}

	public class AuthFormControl<TModel> : Control, IRequireApplicationType where TModel : BaseAuthFormModel, new()
	{
		public EApplicationType ApplicationType { get; set; }

		protected HyperLink _backLink = new HyperLink { CssClass = "back-link" };
		protected LiteralControl _message = new LiteralControl();

		protected override void OnInit(EventArgs e)
		{
			// The model is filled here and serialized only later in OnPreRender, so
			// ApplicationType must be set on the control before Init for the JSON to carry it.
			model.ApplicationType = ApplicationType;
			_backLink.NavigateUrl = FormsAuthentication.DefaultUrl;
			Controls.Add(CreateWrapper());
		}

		protected override void Render(HtmlTextWriter writer)
		{
			base.Render(writer);
		}

		protected override void OnPreRender(EventArgs e)
		{
			base.OnPreRender(e);
			var modelJson = JsonConvert.SerializeObject(model, SerializerSettings.JsonSerializerSettings());

			// Keyed by control type and "Model", so a second control of the same type on a page
			// would not register another block; the final true wraps the text in script tags.
			Page.ClientScript.RegisterClientScriptBlock(GetType(), "Model", string.Format("var model = {0}", modelJson), true);
		}

		/// <summary>
		/// One model per control instance, created through the new() constraint.
		/// </summary>
		protected readonly TModel model = new TModel();

		protected HtmlControl CreateWrapper()
		{
			var mainDiv = new HtmlGenericControl("div");
			mainDiv.Attributes.Add("class", "auth-form");
			mainDiv.Controls.Add(CreatePanel());
			mainDiv.Controls.Add(VersionRow());
			return mainDiv;
		}

		/// <summary>
		/// Derived forms override this to add rows such as CreateMessageRow or CreateLinkRow; the
		/// base panel holds only the logo.
		/// </summary>
		protected virtual HtmlControl CreatePanel()
		{
			var form = new HtmlForm();
			form.Attributes.Add("class", "auth-form-panel");
			form.Controls.Add(CreateLogoRow());

			return form;
		}

		private HtmlControl VersionRow()
		{
			var verDiv = new HtmlGenericControl("div") { InnerText = "Version " + BAMConfiguration.GetCurrentVersion() };
			verDiv.Attributes.Add("class", "version");

			return verDiv;
		}

		protected HtmlControl CreateLogoRow()
		{
			var container = new HtmlGenericControl("div");
			container.Attributes.Add("class", "logo");
			// The image path uses the enum member's name, so application type Foo gives
			// /Insight/Images/Logo/Foo.png.
			var image = new HtmlImage
			{
				Src = $"/Insight/Images/Logo/{ApplicationType}.png"
			};
			container.Controls.Add(image);
			return container;
		}

		protected HtmlControl CreateMessageRow()
		{
			var container = new HtmlGenericControl("div");
			container.Attributes.Add("class", "message");
			container.Controls.Add(_message);
			return container;
		}

		protected HtmlControl CreateLinkRow()
		{
			var container = new HtmlGenericControl("div");
			container.Attributes.Add("class", "back");
			container.Controls.Add(_backLink);

			return container;
		}
	}
}
