/*
 * Runs a registered list of named checks from a console program and reports each outcome in
 * colour. Callers register checks with Add or AddCritical, then call Run with command-line
 * arguments. Run parses an optional name filter and verbose and wait switches, prints a header,
 * runs each check in order and returns the number that threw. Console colour and Console.Out are
 * changed for each check and restored afterwards, so output from the checks does not leak into the
 * summary.
 */
namespace Obrabex.Sdx.Server.Utilities;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Threading;
using System.Text.RegularExpressions;
using Obrabex.Common.Diagnostics.Demystifier;

using System.IO;

#region helper classes
/// <summary>
/// One registered check: its display name, whether a failure stops the run, and a delegate that
/// takes the verbose flag and returns a result text, where null means success.
/// </summary>
public class SelfTestElement
{
    public string                Name;
    public bool                  IsCritical;
    public Func<bool, string>    Action;

    public SelfTestElement()
    {
    }

    public SelfTestElement(string name, Func<bool, string> action)
    {
        Name = name;
        Action = action;
    }

    public SelfTestElement(string name, bool isCritical, Func<bool, string> action)
    {
        Name = name;
        Action = action;
        IsCritical = isCritical;
    }
}

/// <summary>
/// Holds the checks in registration order; Run executes them in that same order.
/// </summary>
public class SelfTest
{
    public IList<SelfTestElement> Items => _tests;
    private readonly List<SelfTestElement> _tests = new List<SelfTestElement>();

    #region constructor/destructor
    public SelfTest()
    {
        ShowHeader = true;
        OperationName = "SELF TEST";
    }
    #endregion

    #region public methods
    public bool      ShowHeader                                                                  { get; set; }    // indicates wether the header information should be displayed
    public string    OperationName                                                               { get; set; }    // the name of the operation presented in the header
    public bool      Verbose                                                                     { get; set; }    // indicates if verbose information should be logged to the console, can be overridden in the Run method with /DEBUG flag
    public bool      Wait                                                                        { get; set; }    // indicates if the user needs to press enter before exiting the process, can be overridden in the Run method with /WAIT flag

    /// <summary>
    /// Wraps a void check so that it returns null, which Run reports as "SUCCESS".
    /// </summary>
    public void Add(string test, Action<bool> action)                                            => Add(test,         x => { action(x); return null; });
    public void AddCritical(string test, Action<bool> action)                                    => AddCritical(test, x => { action(x); return null; });

    public void Add(string test, Func<bool, string> action)                                      => _tests.Add(new SelfTestElement { Name = test,   Action = action                  } );
    public void AddCritical(string test, Func<bool, string> action)                              => _tests.Add(new SelfTestElement { Name = test,   Action = action, IsCritical = true } );

    public int Run(params string[] par)                                                          => Run(CancellationToken.None, par);
    /// <summary>
    /// Returns -1 when help is requested, otherwise the number of checks that threw; skipped checks
    /// and warnings do not count.
    /// </summary>
    public int Run(CancellationToken cancel, params string[] par)
    {
        var    cl      = new CommandLine(par);
        Regex  filter  = null;
        if (cl.IsHelp())
        {
            Console.WriteLine( "SelfTest <test-filter-regular-expression> [/verbose] [/wait]" );
            return -1;
        }
        cl.Parse(args =>
        {
            // Only the first positional argument becomes the filter, compiled as a
            // case-insensitive regex; any later positional is not taken by this branch.
            if (filter == null  &&  args.Positional(v => { filter = new Regex(v, RegexOptions.IgnoreCase); return true; }))  return true;
            if (args.Flag("debug|verbose", v => Verbose = v))  return true;
            if (args.Flag("wait", v => Wait = v))  return true;
            return false;
        });

        if (ShowHeader)
        {
            // The header reports the calling assembly and the process bitness, taking a 4-byte
            // pointer as x86 and any other size as x64.
            var        asm   = Assembly.GetCallingAssembly();
                       var    divider = $"==== {OperationName} ========================";       Console.WriteLine(divider);
                       Console.WriteLine("  Module       : " + asm.GetName().FullName + (Marshal.SizeOf<IntPtr>() == 4 ? " (x86)" : " (x64)"));
                       Console.WriteLine("  System time  : " + DateTimeOffset.Now);
                       Console.WriteLine("  Computer name: " + Environment.MachineName);
                       Console.WriteLine("  OS           : " + Environment.OSVersion.VersionString);
                       Console.WriteLine("  User         : " + WindowsIdentity.GetCurrent()?.Name);
                       // The configuration prefix line appears only when the app domain holds a
                       // string under that key.
                       if (AppDomain.CurrentDomain.GetData("ESvcHost.ConfigGroupName") is string cfg)
                       Console.WriteLine("  Cfg. prefix  : " + cfg);
                       Console.WriteLine(new string('=', divider.Length));
        }

        var        errors  = 0;
        var        skipped = 0;

        foreach (var t in _tests)
        {
            // Cancellation is checked only between checks, so a running check is not interrupted;
            // a cancelled token throws out of Run.
            cancel.ThrowIfCancellationRequested();

            // Colour and writer are captured per check so the finally block can restore them after
            // any outcome.
            var    cc     = Console.ForegroundColor;
            var    output = Console.Out;
            
            try 
            { 
                Console.ForegroundColor = ConsoleColor.White;

                if (Verbose)
                {
                    Console.WriteLine($"--- '{t.Name}' ---");
                    Console.ForegroundColor = cc;
                    // With no filter the comparison is null rather than false, so every check
                    // runs; only a filter that does not match skips a check.
                    if (filter?.IsMatch(t.Name) == false)
                    {
                        skipped++;
                        Console.WriteLine("Test skipped");
                    }
                    else
                    {
                        var    r = t.Action(true) ?? "SUCCESS";
                               // A result starting with "WARNING:" shows yellow, one starting with
                               // "SKIPPED:" keeps the current colour, and any other result shows
                               // green.
                               if (r.StartsWith("WARNING:")) Console.ForegroundColor = ConsoleColor.Yellow;
                          else if (r.StartsWith("SKIPPED:")) {} // retain console color
                          else                              Console.ForegroundColor = ConsoleColor.Green;

                        Console.WriteLine($"--- '{t.Name}' completed successfully ({r}) ---");
                    }
                    Console.WriteLine();
                }
                else
                {
                        // Names are dot-padded to the longest name plus two, so with names "A" and
                        // "Longer" the line reads "A......." followed by " : ".
                        Console.Write((t.Name.PadRight(_tests.Max(tt => tt.Name.Length) + 2, '.')) + " : ");
                        Console.ForegroundColor = cc;
                    string resu;
                    if (filter?.IsMatch(t.Name) == false)
                    {
                        skipped++;
                        resu = "SKIPPED";
                    }
                    else
                    {
                        // In the compact mode the check's own console output goes to a null
                        // stream, so only the result text appears after the padded name.
                        Console.SetOut(new StreamWriter(Stream.Null));
                               resu = t.Action(false) ?? "SUCCESS";
                               if (resu.StartsWith("WARNING:")) Console.ForegroundColor = ConsoleColor.Yellow;
                          else if (resu.StartsWith("SKIPPED:")) {} // retain console color
                          else                             Console.ForegroundColor = ConsoleColor.Green;
                    }
                        Console.SetOut(output);
                        Console.WriteLine(resu);
                }
            }
            catch (Exception err)
            {
                Console.ForegroundColor = ConsoleColor.Red;
                    // The writer must be restored here because the check may have thrown while
                    // output was still redirected to the null stream.
                    Console.SetOut(output);

                if (Verbose == false)
                {
                    Console.WriteLine($"Error: {err.GetFullMessage()}");
                }
                else
                {
                    Console.WriteLine($"--- Error:---");
                    Console.WriteLine(err.ToStringDemystified());
                    Console.WriteLine($"--- '{t.Name}' failed ---");
                }
                Console.ForegroundColor = cc;
                Console.WriteLine();

                errors++;

                // A failing critical check ends the run, so the checks after it are never executed
                // and add no further errors.
                if (t.IsCritical)  break;
            }
            finally
            {
                Console.ForegroundColor = cc;
                Console.SetOut(output);
            }
        }

        if (Wait)
        {
            Console.WriteLine("Press Enter to exit...");
            Console.ReadLine();
        }

        return errors;
    }
    #endregion
}
#endregion
