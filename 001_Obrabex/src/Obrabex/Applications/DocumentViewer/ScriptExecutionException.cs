/*
 * Script exception that also records which script failed; ToString puts a line "ScriptName [name]"
 * before the base exception text, separated by CRLF.
 */
using System;

using System.Windows.Controls;

namespace Obrabex.Applications.DocumentViewer
{
    class ScriptExecutionException : ScriptException
    {
        public ScriptExecutionException(string scriptName, string message, Exception ex) : base(message,ex) 
        {
            ScriptName = scriptName;
        }

        public string ScriptName { get; private set; }

        public override string ToString()
        {
            return String.Format("ScriptName [{0}]\r\n{1}",ScriptName,base.ToString());
        }

    }
}
