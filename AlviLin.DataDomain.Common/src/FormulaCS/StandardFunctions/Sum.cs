/*
 * SUM evaluates every parameter in order, converts each to double and returns their total; for
 * example, SUM(1, 2.5, 3) gives 6.5.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FormulaCS.Common;

namespace FormulaCS.StandardFunctions
{
    
    public class Sum
    {
       public void Function(IFunctionArgs args, IExcelCaller caller)
       {        
            // Calling SUM with zero parameters throws instead of giving 0.
            if (args.Parameters.Length < 1)
                throw new ArgumentException(string.Format("SUM function takes at least 1 arguments, got {0}", args.Parameters.Length), "args");
            
            List<double> listOfArgs = new List<double>();
            foreach(var arg in args.Parameters)
            {
                var argValue= arg.Evaluate();
                // The first ErrorValue, whether from evaluation or from conversion, becomes the
                // result at once, and later parameters are not evaluated.
                if(argValue is ErrorValue)
                {
                    args.Result=argValue;
                    return; 
                }
                var dblArgValue=Conversion.ToDoubleOrErrorValue(argValue);
                if(dblArgValue is ErrorValue)
                {
                     args.Result=dblArgValue;
                     return; 
                }
                listOfArgs.Add((double)dblArgValue);
            }
            
            args.Result=listOfArgs.Sum();
       }
    }
}
