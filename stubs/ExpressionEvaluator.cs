// Stand-in for the ExpressionEvaluator package, which no registry serves: only the members that
// Condiciones calls, handing the evaluation on to DynamicExpresso.Core.
using System;
using System.Collections.Generic;
using System.Text;
using DynamicExpresso;

namespace ExpressionEvaluator
{
    public enum CompiledExpressionType
    {
        BooleanExpression
    }

    public class TypeRegistry
    {
        internal Dictionary<string, object> mSimbolos = new Dictionary<string, object>();
        internal bool mTiposPorDefecto;

        public void RegisterSymbol(string pNombre, object pValor)
        {
            mSimbolos[pNombre] = pValor;
        }

        public void RegisterDefaultTypes()
        {
            mTiposPorDefecto = true;
        }
    }

    public class CompiledExpression
    {
        public string StringToParse { get; set; }
        public TypeRegistry TypeRegistry { get; set; }
        public CompiledExpressionType ExpressionType { get; set; }

        public object Eval()
        {
            Interpreter vInterprete = new Interpreter(TypeRegistry.mTiposPorDefecto ? InterpreterOptions.Default : InterpreterOptions.PrimitiveTypes | InterpreterOptions.SystemKeywords);
            foreach (KeyValuePair<string, object> vSimbolo in TypeRegistry.mSimbolos)
            {
                vInterprete.SetVariable(vSimbolo.Key, vSimbolo.Value, vSimbolo.Value == null ? typeof(object) : vSimbolo.Value.GetType());
            }
            /* BooleanExpression, el único tipo que usan las condiciones */
            return Convert.ToBoolean(vInterprete.Eval(ConvertirTexto(StringToParse)));
        }

        /* El texto llega como lo escriben las condiciones: termina en ';' y sus strings van entre
           comillas simples ('' es el string vacío); DynamicExpresso los quiere entre comillas dobles. */
        private static string ConvertirTexto(string pTexto)
        {
            StringBuilder vTexto = new StringBuilder();
            char vComilla = '\0';
            foreach (char vCaracter in pTexto.Trim().TrimEnd(';'))
            {
                if (vComilla == '\0' && (vCaracter == '\'' || vCaracter == '"'))
                {
                    vComilla = vCaracter;
                    vTexto.Append('"');
                }
                else if (vCaracter == vComilla)
                {
                    vComilla = '\0';
                    vTexto.Append('"');
                }
                else
                {
                    vTexto.Append(vComilla == '\'' && (vCaracter == '"' || vCaracter == '\\') ? "\\" + vCaracter : vCaracter.ToString());
                }
            }
            return vTexto.ToString();
        }
    }
}
