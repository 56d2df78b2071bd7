/*
 * Holds a web site's security options as one configuration element, with each setting read from an
 * attribute of that element in the application's configuration file. Every property reads and
 * writes the base class's indexer under its attribute name. When the attribute is missing, the
 * DefaultValue in its ConfigurationProperty attribute supplies the value. The description of the
 * header setting ties it to allowUnsecureTraffic, so those two settings should be changed
 * together.
 */
using System;
using System.Configuration;
using System.Web;

namespace Obrabex.Sdx.Server.Utilities
{
  /// <summary>
  /// The SettingsGroupDescription and SettingsDescription texts describe the settings; the
  /// ConfigurationProperty attributes define the configuration schema.
  /// </summary>
  [SettingsGroupDescription("Web site advanced security options")]
  public class SiteSecurityOptionsConfigurationElement : ConfigurationElement
  {
    [SettingsDescription("If false (default), only HTTPS access is allowed")]
    [ConfigurationProperty("allowUnsecureTraffic", IsRequired = false, DefaultValue = false)]
    public Boolean AllowUnsecureTraffic 
    {
      // The string key must match the ConfigurationProperty name exactly. The cast unboxes the
      // stored value, and the false default keeps a value present when the attribute is omitted.
      get => (Boolean)this["allowUnsecureTraffic"];
      set => this["allowUnsecureTraffic"] = value;
    }

    /// <summary>
    /// With the defaults, so HTTPS only and this setting true, the description lists all three
    /// headers, including Strict-Transport-Security.
    /// </summary>
    [SettingsDescription("If true (default), add additional Anti-XSS headers to all responses.")]
    [System.ComponentModel.Description(
@"In particular, the following headers are added:

     X-XSS-Protection: 1; mode=block
     X-Frame-Options: SAMEORIGIN

Also, if [allowUnsecureTraffic](#SiteSecurityOptionsConfigurationElement@AllowUnsecureTraffic) is false:

     Strict-Transport-Security: max-age=31536000
")]
    [ConfigurationProperty("addAntiXssHeaders", IsRequired = false, DefaultValue = true)]
    public Boolean AddAntiXssHeaders 
    {
      // The default of true means the headers are on unless the attribute is set to false.
      get => (Boolean)this["addAntiXssHeaders"];
      set => this["addAntiXssHeaders"] = value;
    }

    /// <summary>
    /// The text depends on session state being in use. This element only stores the flag.
    /// </summary>
    [SettingsDescription("If ASP.NET session state is used, the session is bound to the original user's IP address.")]
    [ConfigurationProperty("sessionIpBound", IsRequired = false, DefaultValue = true)]
    public Boolean SessionIpBound
    {
      get => (Boolean)this["sessionIpBound"];
      set => this["sessionIpBound"] = value;
    }

    [SettingsDescription("In ASP.NET WebForms applications, use user identity to encrypt the ViewState")]
    [System.ComponentModel.Description("See <https://msdn.microsoft.com/en-us/library/ms972969.aspx#securitybarriers_topic2> for details")]
    [ConfigurationProperty("useViewStateUserKey", IsRequired = false, DefaultValue = true)]
    public Boolean UseViewStateUserKey
    {
      get => (Boolean)this["useViewStateUserKey"];
      set => this["useViewStateUserKey"] = value;
    }

    /// <summary>
    /// The property name and the attribute name differ here, so configuration files must use
    /// sessionIdInUserKey.
    /// </summary>
    [SettingsDescription("In ASP.NET WebForms applications, include session ID into ViewStateUserKey")]
    [System.ComponentModel.Description("See <https://msdn.microsoft.com/en-us/library/ms972969.aspx#securitybarriers_topic2> for details")]
    [ConfigurationProperty("sessionIdInUserKey", IsRequired = false, DefaultValue = true)]
    public Boolean IncludeSessionIdIntoViewStateUserKey
    {
      // The indexer key is the attribute name sessionIdInUserKey, not the property name.
      get => (Boolean)this["sessionIdInUserKey"];
      set => this["sessionIdInUserKey"] = value;
    }

    /// <summary>
    /// Without IsRequired this attribute is optional like the others, and it falls back to false.
    /// </summary>
    [SettingsDescription("Include application version in HTTP response headers and in user interface")]
    [ConfigurationProperty("showVersion", DefaultValue = false)]
    public Boolean ShowVersion 
    {
      get => (Boolean)this["showVersion"];
      set => this["showVersion"] = value;
    }

    /// <summary>
    /// The value is a header name such as X-Forwarded-For, not an address. A null default means no
    /// header is named.
    /// </summary>
    [SettingsDescription("Name of the header containing original IP address")]
    [System.ComponentModel.Description(
      @"If the application is behind reverse proxy, the proxy may propagate the original user IP address in HTTP headers. 

If this header is present, and contains a valid IP address, the application will use it in logging etc. instead of the real IP address as reported by the web server. E.g. *X-Forwarded-For*")]
    [ConfigurationProperty("originalIpHeader", DefaultValue = null)]
    public String OriginalIpHeader
    {
      get => (String)this["originalIpHeader"];
      set => this["originalIpHeader"] = value;
    }

    /// <summary>
    /// The default same-origin is a standard Referrer-Policy value that sends the Referer header
    /// only to the same origin.
    /// </summary>
    [SettingsDescription("Referer policy")]
    [System.ComponentModel.Description("Strip Referer HTTP header (to avoid leaking RAC etc). https://developer.mozilla.org/en-US/docs/Web/HTTP/Headers/Referrer-Policy")]
    [ConfigurationProperty("referrerPolicy", DefaultValue = "same-origin")]
    public String ReferrerPolicy
    {
      // Any string is accepted as is; no check against the allowed policy values happens here.
      get => (String)this["referrerPolicy"];
      set => this["referrerPolicy"] = value;
    }

    /// <summary>
    /// The value is a regular expression pattern, and the description's example anchors it with ^
    /// and $.
    /// </summary>
    [SettingsDescription("Regular expression to verify that hostname in the incoming HTTP request is valid")]
    [System.ComponentModel.Description(
@"The Host HTTP header is used to specify the hostname that appears in the URL being accepted. This is necessary when multiple websites are being hosted on the same server. 

The Host header can be seen and altered by the user, so its data should not be trusted. With Host header poisoning, an attacker is able to alter this field to a server of their choosing. 
They can then send this malformed request to legitimate users tricking them into following it to their website. 

While this can be mitigated at IIS level, this setting allows to mitigate on the application level as well. 

Example: *^(localhost|127\.0\.0\.1|gateway\.example)$*")]
    [ConfigurationProperty("trustedHostPattern", IsRequired = false, DefaultValue = null)]
    public String TrustedHostPattern
    {
      // The pattern is returned as a raw string. Null, the default, means no pattern is set.
      get => (String)this["trustedHostPattern"];
      set => this["trustedHostPattern"] = value;
    }
  }
}
