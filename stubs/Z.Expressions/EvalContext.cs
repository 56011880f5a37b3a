// Stand-in for Z.Expressions.EvalContext of the Z.Expressions.Eval package, which needs a paid
// licence key. It holds only the members that FormuleBerekening calls and hands the evaluation on
// to the DynamicExpresso.Core package.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Text.RegularExpressions;
using DynamicExpresso;

namespace Z.Expressions
{
    public class EvalContext
    {
        private readonly List<KeyValuePair<string, Delegate>> _functions = new List<KeyValuePair<string, Delegate>>();

        /// <summary>
        /// Makes the public static methods of the type callable by their bare names. A method with
        /// default arguments is registered once for each number of arguments it can take.
        /// </summary>
        public void RegisterStaticMember(Type type)
        {
            foreach (var method in type.GetMethods(BindingFlags.Public | BindingFlags.Static))
            {
                var parameters = method.GetParameters();
                int required = parameters.Count(p => !p.HasDefaultValue);
                for (int count = required; count <= parameters.Length; count++)
                {
                    var lambdaParameters = parameters.Take(count).Select(p => Expression.Parameter(p.ParameterType, p.Name)).ToArray();
                    var arguments = parameters.Select((p, i) => i < count ? (Expression)lambdaParameters[i] : Expression.Constant(p.DefaultValue, p.ParameterType));
                    var lambda = Expression.Lambda(Expression.Call(method, arguments), lambdaParameters);
                    _functions.Add(new KeyValuePair<string, Delegate>(method.Name, lambda.Compile()));
                }
            }
        }

        /// <summary>
        /// Evaluates C# expression text and converts the result to T.
        /// </summary>
        public T Execute<T>(string code)
        {
            object result = NewInterpreter().Eval(StripVerbatim(code));
            return (T)Convert.ChangeType(result, typeof(T), CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Compiles expression text into a delegate of one parameter, whose public properties the text
        /// names directly.
        /// </summary>
        public TDelegate Compile<TDelegate>(string code) where TDelegate : Delegate
        {
            var invoke = typeof(TDelegate).GetMethod("Invoke");
            var scope = Expression.Parameter(invoke.GetParameters()[0].ParameterType, "scope");
            var interpreter = NewInterpreter();
            foreach (var property in scope.Type.GetProperties())
            {
                interpreter.SetExpression(property.Name, Expression.Property(scope, property));
            }
            var body = interpreter.Parse(StripVerbatim(code)).Expression;
            return Expression.Lambda<TDelegate>(Expression.Convert(body, invoke.ReturnType), scope).Compile();
        }

        private Interpreter NewInterpreter()
        {
            var interpreter = new Interpreter();
            foreach (var function in _functions)
            {
                interpreter.SetFunction(function.Key, function.Value);
            }
            return interpreter;
        }

        // C# verbatim identifiers (@Kostprijs) name the same member as the bare name.
        private static string StripVerbatim(string code)
        {
            return Regex.Replace(code, @"@(?=[A-Za-z_])", "");
        }
    }
}
