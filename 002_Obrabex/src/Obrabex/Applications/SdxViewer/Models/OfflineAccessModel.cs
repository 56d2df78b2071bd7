/*
 * Settable bag of offline-access values: a subject, an optional UTC validity window, two passwords
 * as byte arrays and a show-password flag.
 */
using System;

namespace Obrabex.Applications.SdxViewer.Models
{
	internal sealed class OfflineAccessModel
	{
		public String Subject { get; set; }
		public DateTime? ValidFromUtc { get; set; }
		public DateTime? ValidUntilUtc { get; set; }
		public byte[] FullAccessPassword { get; set; }
		public byte[] RestrictedPassword { get; set; }
		public bool ShowPassword { get; set; }
	}
}
