using System.Collections.Generic;
using System.ComponentModel;
using System.Text.RegularExpressions;
using Obrabex.Sdx.ClientServer.CommonData.Eval;
using Obrabex.Sdx.ClientServer.CommonData.Search;

namespace Obrabex.Sdx.ClientServer.CommonData.ClientPolicies
{
  using System;
  using System.IO;
  using System.Linq;
  using System.Reflection;
  using System.Text;
  using System.Threading;
  using System.Xml;
  using System.Xml.Linq;
  using System.Xml.Serialization;
  using Obrabex.Sdx.Container;


  /// <summary>
  /// Client policy class for data exchange mechanisms
  /// </summary>
  [Serializable]
  [PolicyType( "DEMPolicy" )]
  [XmlRoot(ElementName = "DEMPolicy", Namespace = "http://sdx.obrabex.example/namespace/clientpolicies/1")]
  public class DEMPolicy : Policy
  {
    /// <summary>
    /// List of available mechanisms
    /// </summary>
    public List<DataExchangeMechanism> Mechanisms = new List<DataExchangeMechanism>();

    /// <summary>
    /// List of DEM rules
    /// </summary>
    public List<DEMRule> Rules = new List<DEMRule>();

    /// <summary>
    /// List of DEM rules that are evaluated after the selected DEM has been configured. These rules can change the
    /// security label, list of recipients or tags on the message.
    /// </summary>
    public List<DEMRule> PostRules = new List<DEMRule>();

    /// <summary>Options about score</summary>
    public ScoreOptions ScoreOptions = new ScoreOptions();

    /// <summary>List of score rules</summary>
    public List<ScoreRule> ScoreRules = new List<ScoreRule>();

    /// <summary>
    /// List of DEM text strings
    /// </summary>
    public List<DEMText> Texts = new List<DEMText>();

    /// <summary>
    /// Explicitly specify whether distribution lists should be expanded during SDX client processing,
    /// overriding the automatically calculated expandDistributionLists option.
    /// This optimisation option can speed up batch processing of large distribution lists.
    /// </summary>
    [DefaultValue( null )]
    public bool? ExpandDistributionLists { get; set; }

    /// <summary>
    /// Predicate for XmlSerializer, to specify whether 
    /// the ExpandDistributionLists property should be serialized
    /// </summary>
    public bool ShouldSerializeExpandDistributionLists()
    {
      return ExpandDistributionLists.HasValue;
    }

    /// <summary>
    /// Predicate for XmlSerializer, to specify whether 
    /// the ClientType property should be serialized
    /// </summary>
    public bool ShouldSerializeClientType()
    {
      return ClientType != null;
    }
    /// <summary>
    /// Gets the client type of this policy, or null if this policy applies
    /// to all client types (this is the default). 
    /// When a ClientType is specified (e.g. 'IncomingGateway' or
    /// 'OutgoingGateway'), the client will ignore this policy unless this property matches
    /// the ClientCreatorTypeString from the Settings etc.
    /// </summary>
    public string ClientType { get; set; }

    /// <summary>
    /// servername to use for the server. passed in in the security label csv format.
    /// </summary>
    [DefaultValue( null )]
    public string ServerName { get; set; }

    /// <summary>
    /// After expanding variables, check whether a condition requires the
    /// expansion of distribution lists (RecipientsMatch, ExpandedRecipientMatch)
    /// and return true in this case
    /// </summary>
    public bool RequiresExpandedDistributionLists()
    {
      // An explicit ExpandDistributionLists setting always wins. Only when it is unset are the
      // rule conditions inspected.
      if ( !ExpandDistributionLists.HasValue )
      {
        // Only Rules are inspected; PostRules and score rules do not affect this decision.
        return Rules.Any( x => x.Rule != null && requiresExpandedDl( x.Rule ) );
      }

      return ExpandDistributionLists.GetValueOrDefault();
    }

    private static bool requiresExpandedDl( Subexpression s )
    {
      // An Expression with child data is searched recursively. An Expression without data falls
      // through to the Clause check, and any other subexpression counts as not needing expansion.
      var e = s as Expression;
      if ( e?.Data == null )
      {
        var c = s as Clause;
        if ( c == null )
        {
          return false;
        }

        // This is an ordinal, case-sensitive prefix test on the clause name. For example,
        // "RecipientsMatch" and "ExpandedRecipientMatch" both require expansion.
        return c.Name.StartsWith( "Recipient", StringComparison.Ordinal )
               || c.Name.StartsWith( "Expanded", StringComparison.Ordinal );
      }

      return e.Data.Any( requiresExpandedDl );
    }

    /// <summary>
    /// returns a DEM text object matching the textId and security label id provided.
    /// if no exact match found, a more generic text may be returned.
    /// allows 3 forms of matching :
    /// simple.type/securitylabelName.securitylabelcg -> explicit/owner/originator:UPN,reply:UPN,creator:UPN/subject:replyrecipients,cg:clear
    /// simple.type/securitylabelName/securitylabelcg
    /// .type
    /// </summary>
    /// <param name="dem">the selected mechanism</param>
    /// <param name="securityLabelId">the security label Id to match on</param>
    /// <returns>A demtext object or null</returns>
    public DEMText GetDEMText( DataExchangeMechanism dem, string securityLabelId )
    {
      if ( dem == null )
      {
        throw new ArgumentNullException( "dem" );
      }

      return GetDEMText( dem.Type, dem.TextId, securityLabelId );
    }

    private static readonly DEMText s_defaultDEM = new DEMText {
                                                                 Text = string.Empty, TextHtml = string.Empty,
                                                                 TextId = string.Empty
                                                               };

    /// <summary>
    /// returns a DEM text object matching the textId, dem type and security label id provided.
    /// if no exact match found, a more generic text may be returned.
    /// allows 5 forms of matching :
    /// simple.type/securitylabelName.securitylabelcg -> explicit/owner/originator:UPN,reply:UPN,creator:UPN/subject:replyrecipients,cg:clear
    /// simple.type/securitylabelName/securitylabelcg
    /// simple.type/securitylabelName
    /// @type/securitylabelName/securitylabelcg
    /// @type/securitylabelName
    /// @type
    /// </summary>
    /// <param name="demType">dem type</param>
    /// <param name="demTextId">dem textId</param>
    /// <param name="securityLabelId">the security label Id to match on</param>
    /// <returns>A demtext object or null</returns>
    public DEMText GetDEMText( DEMType demType, string demTextId, string securityLabelId )
    {
      // Candidate ids are tried from most to least specific, and the first text matching any
      // candidate wins, whatever its position in Texts. For example, TextId "simple.type" with
      // label "Secret" tries "simple.type/Secret", then "simple.type", then "@Type/Secret", then
      // "@Type", then the empty id.
      var typeId = "@" + XmlConversionHelper.ToString(demType);
      var idsToMatch = new[] {
                               (demTextId + '/' + securityLabelId), demTextId,
                               typeId + '/' + securityLabelId, typeId,
                               String.Empty
                             };
      foreach ( var idToMatch in idsToMatch )
      {
        // A null demTextId makes the second candidate null, so it is skipped. The first candidate
        // still exists, as "/" plus the label.
        if ( idToMatch == null )
        {
          continue;
        }

        foreach ( var text in Texts )
        {
          // One text can carry several ids, separated by ',' or ';'. A null TextId becomes a
          // single empty id, so it only matches the final empty candidate.
          var textIds = ( text.TextId ?? String.Empty ).Split( new[] {',', ';'} );
          foreach ( var textId in textIds )
          {
            var currentId = textId ?? String.Empty;

            // no trailing '/', so it has to be an exact match
            if ( StringComparer.OrdinalIgnoreCase.Compare( currentId, idToMatch ) == 0 ||
                 ( currentId.EndsWith( "/" ) && idToMatch.StartsWith( currentId, StringComparison.OrdinalIgnoreCase ) ) )
            {
              return text;
            }
          }
        }
      }

      // The result is never null. With no match, this shared default with empty strings is
      // returned, so callers must not modify it.
      return s_defaultDEM;
    }

    /// <summary>
    /// find the index of an existing DEM by type. Returns -1 if not found.
    /// </summary>
    public int FindIndexOfDEM( DEMType type )
    {
      for ( var i = 0; i < Mechanisms.Count; i++ )
      {
        if ( Mechanisms[ i ].Type == type )
        {
          return i;
        }
      }

      return -1;
    }

    /// <summary>
    /// Attempts to find the named DEM
    /// </summary>
    /// <param name="type">the type of the DEM to find</param>
    /// <returns>The dem, or null if not found</returns>
    public DataExchangeMechanism FindDEM( DEMType type )
    {
      var i = FindIndexOfDEM( type );

      if ( i != -1 )
      {
        return Mechanisms[ i ];
      }

      return null;
    }

    /// <summary>
    /// Return the value of the time interval after which we give up trying to score the message attachment
    /// </summary>
    /// <returns>A (potentially default value if not specified) </returns>
    public TimeSpan GetScoreTimeout()
    {
      // The gateway-specific timeout applies only when ClientType equals the Gateway name.
      // Otherwise, or when it is unset, the general Timeout is used, then 30 seconds.
      return ( ClientType == CommonData.ClientType.Gateway.ToString()
                 ? ScoreOptions?.GatewayTimeout
                 : default( TimeSpan? ) ) ??
             ScoreOptions?.Timeout ?? TimeSpan.FromSeconds( 30 );
    }

    /// <summary>
    /// Return the value of the time interval after which we give up trying to score the message
    /// </summary>
    /// <returns>A (potentially default value if not specified) </returns>
    public TimeSpan GetScoreTotalTimeout()
    {
      // The precedence is the same as for the per-attachment timeout: gateway total, then general
      // total.
      return ( ClientType == CommonData.ClientType.Gateway.ToString()
                 ? ScoreOptions?.GatewayTotalTimeout
                 : default( TimeSpan? ) ) ??
             ScoreOptions?.TotalTimeout ?? TimeSpan.FromSeconds( GetScoreTimeout().TotalSeconds * 4 );
    }

    /// <summary>
    /// Creates a score calculator if there is any score rules or the policy expects
    /// a score upload, or null otherwise.
    /// </summary>
    /// <param name="textExtraction">Text extraction service</param>
    /// <param name="debugLog">A writer to provide scoring debug</param>
    /// <param name="force">Forcing This Score Calculator.</param>
    /// <returns>A score calculator or null</returns>
    public IScoreCalculator CreateScoreCalculator( ITextExtraction textExtraction, TextWriter debugLog = null,
                                                   bool force = false )
    {
      // With no score rules and no score upload, no calculator is built unless force is set.
      if ( !( ScoreOptions.UploadScores || ScoreRules.Count > 0 ) &
           !force )
      {
        return null;
      }

      // Classification internals are suppressed for every mode except Plaintext. Stamp metadata is
      // added only for Securityclassification.
      var opts = new ExtractTextOptions {
                                          MaxLength = ScoreOptions.MaxLength,
                                          SupressClassificationInternals = ScoreOptions.Classification !=
                                                                           ScoreClassification.Plaintext,
                                          AddStampMetadata = ScoreOptions.Classification == ScoreClassification.Securityclassification,
                                          Hints = ScoreOptions.Hints,
                                          ImageMetadata = ScoreOptions.ImageMetadata,
                                          ImageMinPixels = ScoreOptions.ImageMinPixels
                                        };

      var calculatorTimeout = GetScoreTimeout();
      var totalCalculatorTimeout = GetScoreTotalTimeout();

      var calculator = new ScoreCalculator( ScoreRules, textExtraction, opts, calculatorTimeout,
                                            totalCalculatorTimeout, ClientType,
                                            ScoreOptions.PlaintextFallback );

      // In debug mode the supplied log is wrapped in a TeeWriter, and the wrapping happens even
      // when debugLog is null.
      calculator.DebugLog = ActiveDEMHelper.IsDebug() ? new ActiveDEMHelper.TeeWriter( debugLog ) : debugLog;

      return calculator;
    }

    /// <summary>
    /// Creates a score file list from message parts.
    /// </summary>
    /// <param name="subject">message subject string</param>
    /// <param name="emailBody">message email body string</param>
    /// <param name="attachments">single message attachment</param>
    /// <param name="debugLog">A writer to provide scoring debug</param>
    /// <returns>A score file list</returns>
    public IScoreFileList CreateScoreFileList( string subject, string emailBody, IContainer attachments,
                                               TextWriter debugLog = null )
    {
      var opts = ScoreFileListOptions.None;
      if ( ScoreOptions.ExpandArchives )
      {
        opts |= ScoreFileListOptions.ExpandArchives;
      }

      return new ScoreFileList( subject, emailBody, attachments, opts );
    }

    /// <summary>
    /// Applies these rules to obtain the active dem, and then expands any policy variables in
    /// the dem id string. After this method, ActiveDEMInfo.SelectedItem
    /// should be the selected DEM, after variable expansion, and EmailOrigin conditional modification.
    /// </summary>
    /// <param name="conditions">The conditions to select the DEM with.</param>
    /// <param name="cancel">Allows evaluation to cancel.</param>
    /// <returns></returns>
    public ActiveDEMInfo GetActive( DEMSelectionParameters conditions, CancellationToken cancel = default )
    {
      return ActiveDEMHelper.GetActive( Mechanisms, Rules, conditions, null, cancel );
    }

    /// <summary>
    /// Applies these rules to obtain the active dem, and then expands any policy variables in
    /// the dem id string.
    /// </summary>
    /// <param name="conditions">The conditions to select the DEM with.</param>
    /// <param name="isSupportedOverride">Evaluates whether a particular DEM is accepted or not</param>
    /// <param name="cancel">Allows evaluation to cancel.</param>
    /// <returns></returns>
    public ActiveDEMInfo GetActive( DEMSelectionParameters conditions, Func<DEMSelectionParameters, DataExchangeMechanism, bool?> isSupportedOverride, CancellationToken cancel )
    {
      return ActiveDEMHelper.GetActive( Mechanisms, Rules, conditions, isSupportedOverride, cancel );
    }

    /// <summary>
    /// Executes the post-rules with the detail of the selected and active
    /// DEM
    /// </summary>
    /// <param name="di">The detail to apply the rules against (and will be modified).</param>
    public void ExecutePostRules( ActiveDEMInfo di )
    {
      // The post-rule context starts from the selection result's label and tags, so each post rule
      // sees the changes made by earlier ones.
      var context = new DEMEvaluationContext( new DEMSelectionParameters {
                                                SecurityLabelId = di.SecurityLabelId,
                                                TagList = di.Tags
                                              }, di.SelectedItem );

      foreach ( var r in PostRules )
      {
        bool temp;

        // I guess it would be nicer to propagate an exception, but now I use the bool return because
        // I'm worried something old (non-conformant with policy validation) somewhere is already
        // using policies with bad post rule elements (e.g. that point at a non-existent security label).
        if ( !context.Evaluate( r, di, CancellationToken.None, out temp ) )
        {
          // Bail out if something goes wrong, as we should have validated no errors at compile time
          break;
        }
      }

      // The results are written back only after all rules have run. The label, tags and added
      // recipients all come from the context, so di is replaced rather than merged.
      di.SecurityLabelId = context.SecurityLabelId;
      di.Tags = context.TagList.ToArray();
      di.AddRecipients = context.AddRecipientList.ToArray();
    }

    /// <summary>
    /// Check if this policy indicates that any content hash categorisation is going to be used.
    /// </summary>
    /// <returns>False if there is no possibility that content hashes is used.</returns>
    public bool HasContentHashes()
    {
      if ( ScoreRules != null )
      {
        // Category lists may be separated by ';', '|' or ','. Any entry starting with '#', after
        // leading spaces, marks a content-hash category.
        return ScoreRules.Where( sc => sc.Category != null )
                         .SelectMany( sc => sc.Category.Split( new[] {';', '|', ','} ),
                                      ( sc, c ) => new {sc, c} )
                         .Where( a => a.c.TrimStart().StartsWith( "#", StringComparison.Ordinal ) )
                         .Any( a => true );
      }

      return false;
    }

    /// <summary>
    /// Check if this policy indicates that public keywords is going to be used.
    /// </summary>
    /// <returns>False if there is no possibility that public keywords are used.</returns>
    public bool HasPublicKeywords()
    {
      if ( ScoreRules != null )
      {
        // OnError, OnMatch and OnNotMatch are joined and split on ';' so that every action entry
        // is tested.
        return ScoreRules.Select( sc => new {
                                             sc,
                                             m = sc.OnError + ";" + sc.OnMatch + ";" + sc.OnNotMatch
                                           } )
                         .SelectMany( a => a.m.Split( new[] {';'} ), ( a, c ) => new {a, c} )
                         .Where( a => Regex.IsMatch( a.c, @"^\s*[+-][^_0-9]" ) )
                         .Any( a => true );
      }

      return false;
    }

    /// <summary>
    /// Gets the header text put on a text file cregated from text (from test/decrypteHeader.txt)
    /// or a policy-provided template (in olPolicy).
    /// </summary>
    /// <param name="policy">Policy object, may be null or lack the required template</param>
    /// <param name="receivedDate">Date of message</param>
    /// <param name="mediaLabel">User-friendly media name</param>
    /// <param name="classificationDisplayName">Display classification</param>
    /// <param name="creatorUpn">Switch user</param>
    /// <param name="stringMediaId">Media ID</param>
    /// <param name="sensitivity">Sensitivity</param>
    /// <param name="options">Various options</param>
    /// <returns>A string</returns>
    public static string GetDecryptedHeader( DEMPolicy policy, DateTime receivedDate, string mediaLabel,
                                             string classificationDisplayName, string creatorUpn, string stringMediaId,
                                             int sensitivity, GetDecryptedHeaderOptions options )
    {
      // A DateTime is converted to local time, so the DateTimeOffset gets the local offset. A
      // Utc-kind value is shifted and an Unspecified one is treated as UTC.
      return GetDecryptedHeader( policy, new DateTimeOffset( receivedDate.ToLocalTime() ), mediaLabel,
                                 classificationDisplayName, creatorUpn, stringMediaId, sensitivity, options );
    }

    /// <summary>
    /// Gets the header text put on a text file cregated from text (from test/decrypteHeader.txt)
    /// or a policy-provided template (in olPolicy).
    /// </summary>
    /// <param name="policy">Policy object, may be null or lack the required template</param>
    /// <param name="receivedDate">Date/time of message</param>
    /// <param name="mediaLabel">User-friendly media name</param>
    /// <param name="classificationDisplayName">Display classification</param>
    /// <param name="creatorUpn">Switch user</param>
    /// <param name="stringMediaId">Media ID</param>
    /// <param name="sensitivity">Sensitivity</param>
    /// <param name="options">Various options</param>
    /// <returns>A string</returns>
    public static string GetDecryptedHeader( DEMPolicy policy, DateTimeOffset receivedDate, string mediaLabel,
                                             string classificationDisplayName, string creatorUpn, string stringMediaId,
                                             int sensitivity, GetDecryptedHeaderOptions options )
    {
      DEMText text = null;

      var attachOnly = ( options & GetDecryptedHeaderOptions.AttachmentOnly ) != 0;
      var verified = ( options & GetDecryptedHeaderOptions.IntegrityVerified ) != 0;
      var html = ( options & GetDecryptedHeaderOptions.Html ) != 0;
      
      if ( policy != null )
      {
        // The text id is composed from the options. For example, AttachmentOnly plus
        // IntegrityVerified gives "#DecryptedAttachmentSigned", matched ignoring case, with only
        // exact ids accepted.
        var key = string.Format( "#Decrypted{0}{1}", attachOnly ? "Attachment" : string.Empty,
                                 verified ? "Signed" : string.Empty );
        foreach ( var t in policy.Texts )
        {
          if ( t.TextId != null && t.TextId.Equals( key, StringComparison.OrdinalIgnoreCase ) )
          {
            text = t;
            break;
          }
        }
      }

      string s = null;
      if ( text != null )
      {
        // If the matching policy text lacks the requested form, s stays null and the embedded
        // resource is used instead.
        s = html ? text.TextHtml : text.Text;
      }

      if ( s == null )
      {
        // The resource name mirrors the options. For example, attachment, signed and html give
        // "decrypt_att_header_signed.htm".
        s = loadText( string.Format( "decrypt{0}_header{1}.{2}", attachOnly ? "_att" : string.Empty,
                                     verified ? "_signed" : string.Empty, html ? "htm" : "txt" ) );
      }

      var te = new TemplateExpander();
      te["MEDIALABEL"] = te["LABEL"] = mediaLabel;
      // The creator is shown only when integrity was verified. An unverified header never names a
      // user, even if creatorUpn is supplied.
      te["SWITCHID"] = te["FROM.SWITCHID"] = ( !string.IsNullOrEmpty( creatorUpn ) && verified )
                                               ? creatorUpn
                                               : "unspecified user";
      te["MEDIAID"] = stringMediaId;
      // GUID and MEDIAID expand to the same value, so templates that use GUID keep working.
      te["GUID"] = stringMediaId; // backward compatibility
      te["CLASSIFICATION"] = classificationDisplayName ?? String.Empty;
      te["SENSITIVITY"] = sensitivity.ToString();
      te["PRODUCT"] = "Obrabex Switch";

      // "r" is the RFC1123 pattern. "F" and "g" depend on the current culture, so the offset from
      // "zzz", such as "+01:00", is appended to make the local time unambiguous.
      te["DECRYPTEDRFC"] = receivedDate.ToString( "r" );
      te["DECRYPTED"] = receivedDate.ToString( "F" ) + receivedDate.ToString( "zzz" );
      te["DECRYPTEDSHORT"] = receivedDate.ToString( "g" ) + receivedDate.ToString( "zzz" );

      // The UTC forms carry no offset suffix because the time is already in UTC.
      var dto = receivedDate.ToUniversalTime();
      te["DECRYPTEDUTCRFC"] = dto.ToString( "r" );
      te["DECRYPTEDUTC"] = dto.ToString( "F" );
      te["DECRYPTEDUTCSHORT"] = dto.ToString( "g" );

      // HTML templates go through ExpandHtml, so inserted values are handled as HTML rather than
      // plain text.
      return html ? te.ExpandHtml( s ) : te.Expand( s );
    }

    private static string loadText( string resourceName )
    {
      // Resource names are matched by suffix, so the assembly's default namespace prefix does not
      // matter. The first match wins.
      var s1 = ".Resources." + resourceName;
      foreach ( var s in Assembly.GetExecutingAssembly().GetManifestResourceNames() )
      {
        if ( s.EndsWith( s1 ) )
        {
          using ( var stream = Assembly.GetExecutingAssembly().GetManifestResourceStream( s ) )
          {
            using ( var r = new StreamReader( stream ) )
            {
              return r.ReadToEnd();
            }
          }
        }
      }

      // A missing resource gives an empty template, which expands to an empty header.
      return String.Empty;
    }
  }

  /// <summary>
  /// Xml backed configuration for e-mail policy
  /// </summary>
  [Serializable]
  [XmlType( Namespace = "http://sdx.obrabex.example/namespace/clientpolicies/1" )]
  public class Email_DEMConfiguration : DEMConfiguration
  {
  }

  /// <summary>
  /// Xml backed configuration for e-mail body policy
  /// </summary>
  [Serializable]
  [XmlType( Namespace = "http://sdx.obrabex.example/namespace/clientpolicies/1" )]
  public class EmailBody_DEMConfiguration : DEMConfiguration
  {
  }

  /// <summary>
  /// Xml backed configuration for e-mail plain text policy
  /// </summary>
  [Serializable]
  [XmlType( Namespace = "http://sdx.obrabex.example/namespace/clientpolicies/1" )]
  public class EmailPlainText_DEMConfiguration : DEMConfiguration
  {
  }

  /// <summary>
  /// Xml backed configuration for plaintext cd policy
  /// </summary>
  [Serializable]
  [XmlType( Namespace = "http://sdx.obrabex.example/namespace/clientpolicies/1" )]
  public class PlainTextCD_DEMConfiguration : DEMConfiguration
  {
    /// <summary>
    /// burning options to bypass the windows media center burning wizard and burn via Win API directly.
    /// </summary>
    public CDBurningOptions BurningOptions { get; set; }
  }

  /// <summary>
  /// CD burning options
  /// </summary>
  [Serializable]
  [XmlType( Namespace = "http://sdx.obrabex.example/namespace/clientpolicies/1" )]
  public class CDBurningOptions
  {
    /// <summary>
    /// burning speed specified in KiloBytesPerSecond
    /// default = null, ie - choose the next speed lower than the fastest
    /// 1 CD 1X = 150 KB/S
    /// </summary>
    public int? BurningSpeed;

    /// <summary>
    /// True if the client should ask the user to choose the CD writer to use when more 
    /// than one drive is found, false if the client shouldn't prompt the user.
    /// Default:true.
    /// (Renamed from AskUserToChooseCDDrive)
    /// </summary>
    public bool AskUserToChooseDrive = true;
  }

  /// <summary>
  /// Xml backed configuration for encrypted cd policy
  /// </summary>
  [Serializable]
  [XmlType( Namespace = "http://sdx.obrabex.example/namespace/clientpolicies/1" )]
  public class EncryptedCD_DEMConfiguration : DEMConfiguration
  {
    /// <summary>
    /// burning options to bypass the windows media center burning wizard and burn via Win API directly.
    /// </summary>
    public CDBurningOptions BurningOptions { get; set; }

    /// <summary>
    /// If true, write a switch browser to the disc as well as data
    /// </summary>
    public bool WriteSwitchBrowser { get; set; }
  }

  /// <summary>
  /// Xml backed configuration for file policy
  /// </summary>
  [Serializable]
  [XmlType( Namespace = "http://sdx.obrabex.example/namespace/clientpolicies/1" )]
  public class File_DEMConfiguration : DEMConfiguration
  {
  }

  /// <summary>
  /// This class holds the options which determine how keys are put into the cache.
  /// </summary>
  [Serializable]
  [ClientPolicies.PolicyType( "KeyCachePolicy" )]
  [XmlRoot( ElementName = "KeyCachePolicy", Namespace = "http://sdx.obrabex.example/namespace/clientpolicies/1" )]
  public class KeyCachePolicy : Policy
  {
    /// <summary>
    /// The amount of time to hold keys that are owned by a registered user, after which they are deleted.
    /// The purpose of the cache is to speed things up when we need to access a lot of keys in a short period.
    /// After a day, it's likely we're not accessing keys that often anymore, and we can just go back to
    /// caching the key effective for the time the keyserver will honour the key for.
    /// </summary>
    [XmlIgnore]
    public TimeSpan CachePeriodForRegistered { get; set; }

    /// <summary>
    /// The maximum clock skew we will allow between two different machines expressed as a time span.
    /// </summary>
    [XmlIgnore]
    public TimeSpan MaximumClockSkew { get; set; }

    /// <summary>
    /// Used by xml serialization only.
    /// </summary>
    [XmlElement( "CachePeriodForRegistered" )]
    public string xml_CachePeriodForRegistered
    {
      // TimeSpan.ToString gives the constant "[-][d.]hh:mm:ss[.fffffff]" form. For example, one
      // day is written as "1.00:00:00".
      get { return CachePeriodForRegistered.ToString(); }

      set { CachePeriodForRegistered = XmlTimeSpan.Parse( value ); }
    }

    /// <summary>
    /// Used by xml serialization only.
    /// </summary>
    [XmlElement( "MaximumClockSkew" )]
    public string xml_MaximumClockSkew
    {
      get { return MaximumClockSkew.ToString(); }

      set { MaximumClockSkew = XmlTimeSpan.Parse( value ); }
    }
  }

  /// <summary>
  /// An individual notification message
  /// </summary>
  [Serializable]
  [System.Xml.Serialization.XmlRootAttribute( Namespace = "http://sdx.obrabex.example/namespace/clientpolicies/1" )]
  public class NotificationMessage
  {
    /// <summary>
    /// A unique string identifying the message for subsequent operations such as hiding it. May be null for legacy messages, but a unique id must be supplied in new messages,
    /// </summary>
    [System.Xml.Serialization.XmlAttribute( "id" )]
    public string Id { get; set; }

    /// <summary>
    /// Type - should be SdxAdmin, SdxVendor or Obrabex
    /// </summary>
    [System.Xml.Serialization.XmlAttribute( "type" )]
    public string Type { get; set; }

    /// <summary>
    /// True if the client user should be able to hide this message
    /// </summary>
    [System.Xml.Serialization.XmlAttribute( "userCanHide" )]
    public bool UserCanHide { get; set; }

    /// <summary>
    /// Amount of time the message should be shown before timing out.
    /// </summary>
    [System.Xml.Serialization.XmlIgnore]
    public System.TimeSpan? Timeout { get; set; }

    /// <summary>
    /// Amount of time the message should be shown before timing out, must be of the form
    /// days.hours:minutes:seconds, where days is optional.
    /// </summary>
    [System.Xml.Serialization.XmlAttribute( "timeout" )]
    public string xml_Timeout
    {
      // A null Timeout writes no attribute, and an empty or missing attribute reads back as null.
      get { return Timeout == null ? null : Timeout.ToString(); }
      // TimeSpan.Parse throws a FormatException on text that is not of the form
      // days.hours:minutes:seconds.
      set { Timeout = string.IsNullOrEmpty( value ) ? null : ( TimeSpan? ) TimeSpan.Parse( value ); }
    }

    /// <summary>
    /// Notification message description
    /// </summary>
    public string Description { get; set; }

    /// <summary>
    /// Optional Notification message support text
    /// </summary>
    public string UrlDescription { get; set; }

    /// <summary>
    /// Optional Notification message support URL
    /// </summary>
    public string Url { get; set; }

    /// <summary />
    public NotificationMessage()
    {
    }

    /// <summary />
    public override string ToString()
    {
      var b = new System.Text.StringBuilder( "Message(" + System.Environment.NewLine );

      // Null fields are omitted, but the Url line is always written, with placeholders when its
      // values are missing.
      if ( this.Id != null )
      {
        b.AppendLine( " Id=" + this.Id );
      }

      if ( this.Type != null )
      {
        b.AppendLine( " Type=" + this.Type );
      }

      if ( this.Description != null )
      {
        b.AppendLine( " Description=" + this.Description );
      }

      b.AppendLine( string.Format( " Url={0} ({1})", this.Url ?? "<no URL>", this.UrlDescription ?? "n/a" ) );
      b.AppendLine( ")" );
      return b.ToString();
    }
  }

  /// <summary>
  /// Class wrapping a set of notification message.
  /// </summary>
  [Serializable]
  [ClientPolicies.PolicyType( "NotificationMessagePolicy" )]
  [XmlRoot( ElementName = "NotificationMessagePolicy", Namespace = "http://sdx.obrabex.example/namespace/clientpolicies/1" )]
  public class NotificationMessagesPolicy : Policy
  {
    /// <summary>
    /// Messages in the policy
    /// </summary>
    [System.Xml.Serialization.XmlElement( "Message", typeof( NotificationMessage ) )]
    public List<NotificationMessage> Messages = new List<NotificationMessage>();
  }

  /// <summary>
  /// Map of event id to format string
  /// </summary>
  [Serializable]
  [ClientPolicies.PolicyType( "EventFormatStringsPolicy" )]
  [XmlRoot( Namespace = "http://sdx.obrabex.example/namespace/clientpolicies/1" )]
  public class EventFormatStringsPolicy : Policy
  {
    /// <summary>
    /// All events in the policy.
    /// </summary>
    public EventFormatString[] Strings
    {
      get
      {
        // The getter returns a new array on every call, so changing the array does not change the
        // policy. The order follows the dictionary's enumeration, not the order of the original
        // XML.
        var a = new EventFormatString[Dictionary.Values.Count];

        var i = 0;
        foreach ( var v in Dictionary.Values )
        {
          a[ i++ ] = v;
        }

        return a;
      }

      set
      {
        // The setter replaces all existing entries. Where event codes repeat, the last entry wins,
        // so 2 entries with code 10 leave one.
        Dictionary.Clear();

        foreach ( var v in value )
        {
          Dictionary[ v.EventCode ] = v;
        }
      }
    }

    /// <summary>
    /// Look up the event and produce a format string and return it, all the inserts applied.
    /// </summary>
    /// <param name="eventCode">Event code</param>
    /// <param name="inserts">Inserts to format the string with.</param>
    /// <returns>Format string</returns>
    public string Format( int eventCode, string[] inserts )
    {
      EventFormatString fes;

      // Returns null for an unknown code rather than throwing.
      if ( !Dictionary.TryGetValue( eventCode, out fes ) )
      {
        return null;
      }

      return fes.Format( inserts );
    }

    /// <summary>
    /// Find the event with the event code.
    /// </summary>
    /// <param name="eventCode">Event code</param>
    /// <returns>Event format string</returns>
    public EventFormatString FindFormat( int eventCode )
    {
      EventFormatString fes;

      if ( !Dictionary.TryGetValue( eventCode, out fes ) )
      {
        return null;
      }

      return fes;
    }

    [XmlIgnore]
    private Dictionary<int, EventFormatString> Dictionary = new Dictionary<int, EventFormatString>();
  }

  /// <summary>
  /// Class containing event format specification.
  /// </summary>
  [Serializable]
  public class EventFormatString
  {
    /// <summary>
    /// Event code for event.
    /// </summary>
    public int EventCode;

    /// <summary>
    /// Format specification for event.
    /// </summary>
    public string FormatSpec;

    /// <summary>
    /// Format event with all the inserts.
    /// </summary>
    /// <param name="inserts">Inserts to format the event with.</param>
    /// <returns>Format string.</returns>
    public string Format( string[] inserts )
    {
      // The inserts are copied into an object array so they bind as separate format arguments. Too
      // few inserts for the placeholders in FormatSpec makes String.Format throw a
      // FormatException.
      var args = new object[inserts.Length];

      var i = 0;
      foreach ( var v in inserts )
      {
        args[ i++ ] = v;
      }

      return String.Format( FormatSpec, args );
    }
  }

  /// <summary>This class represents a policy object stored in the switch.</summary>
  [System.Xml.Serialization.XmlRootAttribute( Namespace = "http://sdx.obrabex.example/namespace/clientpolicies/1" )]
  [System.Serializable]
  public class Policy
  {
    /// <summary>Serialize the policy</summary>
    public virtual byte[] Serialize()
    {
      // The runtime type is used, so subclass fields are written with the subclass root element.
      var ser = new XmlSerializer( GetType() );

      var xmlns = new XmlSerializerNamespaces();
      // Fixed prefixes keep the output stable: "c1" for client policies and "q1" for query
      // expressions.
      xmlns.Add( "c1", "http://sdx.obrabex.example/namespace/clientpolicies/1" );
      xmlns.Add( "q1", "http://sdx.obrabex.example/namespace/queryexpr/1" );
      using ( var stream = new MemoryStream() )
      {
        using ( var writer = XmlWriter.Create( stream, s_settings ) )
        {
          ser.Serialize( writer, this, xmlns );
        }

        // ToArray is read after the writer is disposed, so that everything has been flushed into
        // the stream.
        return stream.ToArray();
      }
    }

    /// <summary>Deserialize a policy</summary>
    /// <param name="data">serialized bytes</param>
    public static T Deserialize<T>( byte[] data )
      where T : Policy
    {
      return Deserialize<T>( new MemoryStream( data ) );
    }

    /// <summary>Deserialize a policy</summary>
    /// <param name="stream">a stream to read the XML from</param>
    public static T Deserialize<T>( Stream stream )
      where T : Policy
    {
      // The serializer is built for T, not for the document's root, so the XML root must match T's
      // XmlRoot.
      var ser = new XmlSerializer( typeof( T ) );
      return ( T ) ser.Deserialize( stream );
    }

    /// <summary>
    /// get the policy type information from the attribute on the class
    /// </summary>
    /// <param name="t">the type to analyse</param>
    /// <returns>The policy type string or null</returns>
    public static string GetPolicyTypeFromType( Type t )
    {
      // Only attributes declared directly on t are read, because inherit is false. A subclass
      // without its own PolicyType attribute returns null.
      foreach ( var a in t.GetCustomAttributes( false ) )
      {
        var pt = a as PolicyTypeAttribute;

        if ( pt != null )
        {
          return pt.PolicyType;
        }
      }

      return null;
    }

    /// <summary>
    /// The UTF-8 output has no BOM and no indentation. Newlines in values are written as character
    /// entities, so they survive re-parsing unchanged.
    /// </summary>
    private static XmlWriterSettings s_settings = new XmlWriterSettings {
                                                                           Indent = false,
                                                                           NewLineOnAttributes = false,
                                                                           NewLineHandling = NewLineHandling.Entitize,
                                                                           Encoding = new UTF8Encoding( false )
                                                                         };
  }

  /// <summary>
  /// Attribute to put on the policy class to specify the policy type that the 
  /// published policy should be
  /// </summary>
  [AttributeUsage( System.AttributeTargets.Class, AllowMultiple = false )]
  public class PolicyTypeAttribute : Attribute
  {
    /// <summary>
    /// Default Constructor
    /// </summary>
    /// <param name="policyType">the policy type to publish this policy as.</param>
    public PolicyTypeAttribute( string policyType )
    {
      PolicyType = policyType;
    }

    /// <summary>
    /// gets the policy type string
    /// </summary>
    public string PolicyType { get; private set; }
  }

  /// <summary>
  /// Immutable holder for a policy and an associated 'master' doc.
  /// </summary>
  public class ReferenceDoc
  {
    static readonly XNamespace s_clientPolV1 = "http://sdx.obrabex.example/namespace/clientpolicies/1";
    static readonly XNamespace s_queryV1 = "http://sdx.obrabex.example/namespace/queryexpr/1";

    /// <summary>
    /// Creates a valid reference, either from the policy document containing Parameters/Rules or a full Policy/DemPolicy document. Should work regardless of ordering of arguments.
    /// </summary>
    /// <param name="doc"></param>
    /// <param name="isStale"></param>
    public ReferenceDoc( XDocument doc, bool isStale )
    {
      // These collections are filled only after being exposed through the read-only properties.
      // The object is fully populated by the end of the constructor and is never modified
      // afterwards.
      var parameters = new Dictionary<string, string>();
      var rules = new List<DEMRule>();
      var scoreRules = new List<ScoreRule>();

      // Capture immutable instance variables first as the rest is in a conditional.
      this.Parameters = parameters;
      this.Rules = rules;
      this.ScoreRules = scoreRules;
      this.IsStale = isStale;

      // A null document or a document without a root gives empty parameters and rules, not an
      // exception.
      if ( doc?.Root != null )
      {
        // Every element is given the expected namespace first, so documents written without
        // namespaces, or with other ones, can still be deserialized.
        var docel = forceNamespace( doc.Root );
        var p = docel.Element( s_clientPolV1 + "Parameters" );
        if ( p != null )
        {
          foreach ( var pp in p.Elements() )
          {
            // Parameters are keyed by local name. A repeated name keeps the last value.
            parameters[ pp.Name.LocalName ] = pp.Value;
          }
        }

        var r = docel.Element( s_clientPolV1 + "Rules" );
        var s = docel.Element( s_clientPolV1 + "ScoreRules" );

        // Only the Rules and ScoreRules sections are re-serialized inside a DEMPolicy wrapper.
        // This reuses the XmlSerializer mapping whether the source was a full policy or a
        // parameters-and-rules document.
        if ( r != null || s != null )
        {
          using ( var ms = new MemoryStream() )
          {
            new XElement( s_clientPolV1 + "DEMPolicy", r, s ).Save( ms,
                                                                    SaveOptions.DisableFormatting );
            // The stream is rewound so the deserializer reads from the start of the saved XML.
            ms.Position = 0;

            var demPolicySerialiser = new XmlSerializer( typeof( DEMPolicy ) );
            var demPolicy = ( DEMPolicy ) demPolicySerialiser.Deserialize( ms );

            if ( demPolicy.Rules != null )
            {
              rules.AddRange( demPolicy.Rules );
            }

            if ( demPolicy.ScoreRules != null )
            {
              scoreRules.AddRange( demPolicy.ScoreRules );
            }
          }
        }
      }
    }

    private static XElement forceNamespace(XElement el)
    {
      XName name;
      // Element names ending in "Match" or "Range", or starting with "Expression" or "String", are
      // placed in the query namespace, and all other elements in the client-policies namespace.
      // The test is by name only, so a policy element with such a name would also move.
      if(el.Name.LocalName.EndsWith("Match", StringComparison.Ordinal)
        || el.Name.LocalName.EndsWith("Range", StringComparison.Ordinal)
        || el.Name.LocalName.StartsWith("Expression", StringComparison.Ordinal)
        || el.Name.LocalName.StartsWith("String", StringComparison.Ordinal))
      {
        name = s_queryV1 + el.Name.LocalName;
      }
      else
      {
        name = s_clientPolV1 + el.Name.LocalName;
      }

      // Text is kept only on leaf elements. Whitespace between children is dropped, and an empty
      // leaf gets no text node.
      return new XElement(name, el.Attributes().Where(x => x.Name.Namespace.NamespaceName != "xmlns" && !(x.IsNamespaceDeclaration && x.Name.Namespace == XNamespace.None)), el.Elements().Select(forceNamespace),
                          !el.HasElements && !string.IsNullOrEmpty(el.Value) ? new XText(el.Value) : null);
    }

    /// <summary>
    /// Parameters in the policy.
    /// </summary>
    public IReadOnlyDictionary<string, string> Parameters { get; }

    /// <summary>
    /// Rules in the policy
    /// </summary>
    public IReadOnlyCollection<DEMRule> Rules { get; }

    /// <summary>
    /// Score Rules in the policy.
    /// </summary>
    public IReadOnlyCollection<ScoreRule> ScoreRules { get; }

    /// <summary>
    /// Whether or not this document was created as a stale cached document.
    /// </summary>
    public bool IsStale { get; }
  }
}
