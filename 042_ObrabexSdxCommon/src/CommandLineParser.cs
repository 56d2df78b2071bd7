/*
 * Splits an argument array into switches, each token starting with '-' or '/', plus the plain
 * tokens that follow each one. It hands each switch and its arguments to an overridable handler.
 * The base handler only traces them and returns true; a subclass stops parsing by returning false.
 */
using System.Diagnostics;
using System.Collections.Generic;

namespace Obrabex.Sdx.Common
{
    public abstract class CommandLineParser
    {
        public virtual void Parse(string[] args)
        {
            var cmdStack = new Queue<string>(args);
            
            while (cmdStack.Count > 0)
            {
                // Only the switch name is lowercased; its arguments keep their case. A leading
                // token without a prefix is still taken as a command, e.g. 'x a -b' gives x with
                // [a], then b with [].
                var cmd = cmdStack.Dequeue().ToLowerInvariant();

                var cmdArgs = new List<string>();

                if (cmd.StartsWith("-") || cmd.StartsWith("/"))
                    cmd = cmd.Substring(1);          

                while (cmdStack.Count > 0)
                {
                    var nextCmd = cmdStack.Peek();
            
                    if (nextCmd.StartsWith("-") || nextCmd.StartsWith("/"))
                        break;              
             
                    cmdArgs.Add(cmdStack.Dequeue());
                }

                if(OnProcessCmd(cmd, cmdArgs.ToArray()))
                    continue;

                break;
            }
        }

        protected virtual bool OnProcessCmd(string cmd, string[] arguments)
        {
            Trace.WriteLine(string.Format("[CommandLineParser] cmd: {0} ", cmd));

            foreach (var argument in arguments)
            {
                Trace.WriteLine(string.Format("[CommandLineParser] arg: {0}", argument));
            }

            return true;
        }
    }
}
