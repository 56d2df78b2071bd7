/*
 * Produces the SMTP QUIT command text, and inherits reply handling unchanged.
 */
namespace Obrabex.Sdx.Mail.Smtp
{
    class QuitCommand : CommandBase
    {
        public override string ToString()
        {
            return "QUIT";
        }
    }
}
