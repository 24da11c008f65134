/*
 * Implements a text command console. DebugConsoleModel keeps an append-only log, published through
 * a BehaviorSubject, and dispatches commands by name to methods registered through reflection;
 * ICA2Debug registers its own public methods as the commands. A line is echoed, split on spaces
 * and matched to a method by exact name, and its arguments are converted to the parameter types
 * before the method is invoked. Each failure writes an indented message instead.
 */
using System;
using System.Text;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Collections.Generic;
using System.Reflection;
using System.Linq;
using ICanAnimate2.Model;
using ICanAnimate2.WpfHelpers;

namespace ICanAnimate2.DebugConsole
{
    public class DebugConsoleModel
    {
        private StringBuilder outputText = new StringBuilder();
        /// <summary>
        /// A BehaviorSubject replays its latest value to each new subscriber, so a console opened
        /// later still shows the full log.
        /// </summary>
        private BehaviorSubject<string> outputStream = new BehaviorSubject<string>("");
        private Dictionary<string, Tuple<object, MethodInfo>> functions = new Dictionary<string, Tuple<object, MethodInfo>>();

        public DebugConsoleModel()
        {
        }

        private void WriteLine(string text)
        {
            WriteLineNoIndent("  " + text);
        }
        private void WriteLineNoIndent(string text)
        {
            outputText.AppendLine(text);
            outputStream.OnNext(outputText.ToString());
        }

        public void RegisterMethod(object obj, MethodInfo method)
        {
            // Keyed by method name only, so registering a second method with the same name
            // replaces the first.
            functions[method.Name] = Tuple.Create(obj, method);
        }

        public IObservable<string> OutputText()
        {
            return outputStream;
        }

        private IEnumerable<Tuple<int, T>> Number<T>(IEnumerable<T> source)
        {
            int index = 1;
            foreach (var arg in source)
            {
                yield return Tuple.Create(index, arg);
                ++index;
            }
        }

        public void IssueCommand(string command)
        {
            WriteLineNoIndent(command);

            var parts =
                from x in
                    command.Split(' ')
                where x.Trim().Length > 0
                select x;

            if (parts.Count() == 0 || !functions.ContainsKey(parts.First()))
            {
                WriteLine("Command not recognized");
                return;
            }
            var func = functions[parts.First()];
            // Checked before building the arguments, because each argument's position indexes the
            // parameter array; with too many arguments that index would run past its end.
            if (parts.Count() - 1 > func.Item2.GetParameters().Length)
            {
                WriteLine("Function expects " + func.Item2.GetParameters().Length + " arguments");
                return;
            }
            // The query is lazy, so Parse runs again each time Any, First, Count or Select
            // enumerates it. Example: "perfc on" yields (1, OnOff.on) for perfc's single OnOff
            // parameter.
            var pars =
                from arg in Number(parts.Skip(1))
                let parameterType = func.Item2.GetParameters()[arg.Item1 - 1].ParameterType
                select Tuple.Create(arg.Item1, Parse(arg.Item2, parameterType));
            if (pars.Any(x => x.Item2 == null))
            {
                int badInput = pars.First(x => x.Item2 == null).Item1;
                WriteLine("Error parsing argument " + badInput);
                return;
            }
            // Catches too few arguments: "perfc" alone gives zero parsed values against one
            // parameter.
            if (pars.Count() != func.Item2.GetParameters().Length)
            {
                WriteLine("Function expects " + func.Item2.GetParameters().Length + " arguments");
                return;
            }

            // An exception from the invoked method reaches the caller wrapped in a
            // TargetInvocationException.
            func.Item2.Invoke(func.Item1, pars.Select(x => x.Item2).ToArray());
        }

        private object Parse(string value, Type type)
        {
            // Only enum parameters can be parsed, by Enum.Parse on a case-sensitive member name or
            // a numeric value. Any other type gives null, which IssueCommand reports as a parsing
            // error.
            if (type.IsEnum)
            {
                try
                {
                    return Enum.Parse(type, value);
                }
                catch (Exception)
                {
                    return null;
                }
            }
            return null;
        }
    }

    public class ICA2Debug
    {
        AppCommands commands;
        AppQueries queries;
        ApplicationModel appModel;

        public ICA2Debug(DebugConsoleModel model, AppCommands commands, AppQueries queries, ApplicationModel appModel)
        {
            this.appModel = appModel;
            this.commands = commands;
            this.queries = queries;

            Register(model, "gc");
            Register(model, "perfc");
            Register(model, "crash");
        }

        private void Register(DebugConsoleModel model, string method)
        {
            model.RegisterMethod(this, GetType().GetMethod(method));
        }

        public void perfc(OnOff newvalue)
        {
            if (newvalue == OnOff.on)
            {
                appModel.MediaRendering.ShowPerfCounter();
            }
            else
            {
                appModel.MediaRendering.HidePerfCounter();
            }
        }

        public void gc()
        {
            System.GC.Collect();
        }

        public void crash()
        {
            throw new ApplicationException("TEST EXCEPTION THROWN FROM DEBUG CONSOLE");
        }
    }
}
