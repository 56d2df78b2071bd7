/*
 * Builds InformationControlData for the dialogs from security-label, tag, DEM, send-validation and
 * plain-content inputs. Most paths go through TokenizeMessage, which splits the text at a literal
 * backslash-r-backslash-n sequence: the part before it becomes the title and the part after it the
 * message, each run through DemMessageTokenizer. The public methods then fill a missing title from
 * the file reader, each with its own key.
 */
using Obrabex.ControlLibraries.DynamicTextControl.Contract;
using Obrabex.Sdx.ClientServer.CommonData.ClientPolicies;
using Obrabex.Sdx.Office.Outlook.Legacy;

namespace Obrabex.Sdx.Office.Outlook.Dialogs
{
    /// <summary>
    /// Creates information control data from different data contracts
    /// </summary>
    public sealed class InformationControlDataBuilder : IInformationControlDataBuilder
    {
        private readonly IObrabexFileReader _obrabexFileReader;

        public InformationControlDataBuilder( IObrabexFileReader obrabexFileReader )
        {
            _obrabexFileReader = obrabexFileReader;
        }

        public InformationControlData FromSecurityRequest( RequestSecurityLabelDetails requestSecurityLabelDetails )
        {
            // This path does not tokenize. The subtitle becomes the message only when a title is
            // present; otherwise the message stays empty and the title comes from the default key.
            InformationControlData informationControlData = new InformationControlData( string.Empty );
            informationControlData.Title = DetermineTitle(requestSecurityLabelDetails.Title, "GetSecurityLabelDefaultInfo");

            if ( !string.IsNullOrEmpty( requestSecurityLabelDetails.Title ) )
            {
                informationControlData.Message = requestSecurityLabelDetails.Subtitle;
            }

            return informationControlData;
        }

        public InformationControlData FromTagRequest( RequestTagDetails requestTagDetails )
        {
            InformationControlData informationControlData = TokenizeMessage(requestTagDetails.Question);

            // A title embedded in the question wins; otherwise the request's title is used, and
            // when that is empty, the default header key.
            if ( string.IsNullOrWhiteSpace( informationControlData.Title ) )
            {
                informationControlData.Title = DetermineTitle( requestTagDetails.Title, "RequestTagDialogHeaderTitle" );
            }

            return informationControlData;
        }

        public InformationControlData FromContent( string content )
        {
            InformationControlData informationControlData = TokenizeMessage( content );

            if ( string.IsNullOrWhiteSpace( informationControlData.Title ) )
            {
                informationControlData.Title = _obrabexFileReader[ "UnableToSendMessageTitle" ];
            }

            return informationControlData;
        }

        public InformationControlData FromSendValidation( string message )
        {

            // An empty message shows the default confirm text as it is, without tokenizing.
            InformationControlData informationControlData = string.IsNullOrEmpty( message )
            ? new InformationControlData() { Message = _obrabexFileReader[ "WpfTnpConfirmDialogMessage" ] }
            : TokenizeMessage( message );

            if ( string.IsNullOrWhiteSpace( informationControlData.Title ) )
            {
                informationControlData.Title = _obrabexFileReader[ "WpfRbpSideBarTitle" ];
            }

            return informationControlData;
        }

        private string DetermineTitle( string title, string titleFileReaderKey )
        {
            return string.IsNullOrEmpty( title ) ? _obrabexFileReader[ titleFileReaderKey ] : title;
        }

        public InformationControlData FromActiveDemInfo( ActiveDEMInfo activeDemInfo, string titleFileReaderKey )
        {
            InformationControlData informationControlData = TokenizeMessage( activeDemInfo.MessageText );
            // Replaces any title taken from the message text, unlike the other builders, which
            // keep it.
            informationControlData.Title = _obrabexFileReader[ titleFileReaderKey ];

            return informationControlData;
        }

        /// <summary>
        /// Static entry for callers without a file reader; the title stays null when the text has
        /// no separator.
        /// </summary>
        public static InformationControlData Build( string message ) => TokenizeMessage( message );

        private static InformationControlData TokenizeMessage( string message )
        {
            // The separator is the four characters backslash, r, backslash, n as written in the
            // text, not a real line break. Example: Stop\r\nNot allowed gives title Stop and
            // message Not allowed.
            var parts = message.Split( new[] { "\\r\\n" }, System.StringSplitOptions.None );

            string text;
            string title = null;

            // Only the text between the first and second separator becomes the message; anything
            // after a second separator is dropped.
            if ( parts.Length > 1 )
            {
                title = TokenizeTitle( message, parts );
                text = DemMessageTokenizer.Tokenize( parts[ 1 ] );
            }
            else
            {
                text = DemMessageTokenizer.Tokenize( message );
            }

            
            var informationControlData = new InformationControlData( text ) { Title = title };
            return informationControlData;
        }

        private static string TokenizeTitle(string message, string[] parts )
        {
            // If the tokenized first part is blank, the whole untokenized message, separator
            // included, becomes the title.
            return !string.IsNullOrEmpty( DemMessageTokenizer.Tokenize( parts[ 0 ] ).Trim() ) ? DemMessageTokenizer.Tokenize( parts[ 0 ] ).Trim() : message;
        }

    }

}
