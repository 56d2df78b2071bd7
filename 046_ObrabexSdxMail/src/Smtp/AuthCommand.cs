using System;

namespace Obrabex.Sdx.Mail.Smtp
{
    class AuthCommand : CommandBase
    {
        public string _pass;

        public AuthCommand(string username, string password)
        {
            // Base64 of ASCII username, NUL, username, NUL, password, sent inline after AUTH
            // PLAIN.
            _pass = System.Convert.ToBase64String(EncodingFactory.ASCII.GetBytes(
                String.Format("{0}\0{0}\0{1}", username, password)));
        }

        public override string ToString()
        {
            return "AUTH PLAIN " + _pass;
        }
    }
}
