/*
 * Parses one SMTP reply line into a numeric code and its text, and groups the code into Success
 * (200–399), Transient (400–499) or Failure for anything else.
 */
using System;

namespace Obrabex.Sdx.Mail.Smtp
{
	public class SmtpResponse
	{
		public string Message { get; private set; }

		public int Code { get; private set; }

		public static SmtpResponse Parse(string value)
		{
			// For example, "250-SIZE 1000" gives code 250 and message "SIZE 1000"; "250" alone is
			// too short and throws SmtpException.
			if (value != null && value.Length > 3)
			{
				int sep = value.IndexOfAny(new[] {' ', '-'});
				int code;
				if (sep >= 0 && int.TryParse(value.Substring(0, sep), out code))
				{
					return new SmtpResponse(code, value.Substring(sep + 1));
				}
			}
			throw new SmtpException("Invalid SMTP response: " + value);
		}

		public SmtpResponse(int code, string message)
		{
			this.Message = message;
			this.Code = code;
		}

		public ResponseCodeType CodeType
		{
			get
			{
				if (Code >= 200 && Code < 400)
					return ResponseCodeType.Success;
				if (Code >= 400 && Code < 500)
					return ResponseCodeType.Transient;
				else
					return ResponseCodeType.Failure;
			}
		}

		public override string ToString()
		{
			return String.Format("{0:000}-{1}", Code, Message);
		}
	}
}
