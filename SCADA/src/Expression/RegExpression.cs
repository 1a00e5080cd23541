/*
 * Turns a formula whose register references are written in braces into a DynamicExpresso
 * expression and evaluates it against a device. CreateExpression replaces each braced reference
 * with a parameter name p1, p2, … and records, for each parameter, the register name and optional
 * property that VariableAnalysis splits out. At run time ExcuteExpression reads each recorded
 * register from the device and passes the values as named parameters. It parses the body once into
 * the cached Lambda, invokes it and writes the result as text into a write-back register. The
 * overload taking a register name only resolves that register, then calls the RegInfo overload.
 */
using DynamicExpresso;
using SCADA.Drive;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace SCADA.Expression
{
    /// <summary>
    /// 计算表达式
    /// </summary>
    public class RegExpression
    {
        /// <summary>
        /// 包含寄存器的原始表达式
        /// </summary>
        public string ExpressionBody { get; set; }

        /// <summary>
        /// 全部寄存器变量
        /// </summary>
        public Dictionary<string, RegVariable> RegVariables { get; set; }

        /// <summary>
        /// 构建一个表达式
        /// </summary>
        /// <param name="expressionStr"></param>
        /// <returns></returns>
        public static RegExpression CreateExpression(string expressionStr)
        {
            // Null or empty text produces no expression object, so callers must handle a null
            // return.
            if (string.IsNullOrEmpty(expressionStr))
            {
                return null;
            }

            //查找寄存器
            MatchCollection m = Regex.Matches(expressionStr,@"\{(.+?)\}");

            //将表达式中寄存器名字替换为参数名
            string newExpressionStr = expressionStr;
            Dictionary<string, RegVariable> dic = new Dictionary<string, RegVariable>();
            // Parameter numbering starts at 1 and advances only for references that are not empty.
            var intStr = 1;
            // Matches are taken from the original text, each running to the nearest closing brace;
            // for example "{A.x}+{B}*2" becomes "p1+p2*2", with p1 mapped to Name A and Property
            // x, and p2 to Name B with no property.
            foreach (Match match in m)
            {
                // Strips the braces, surrounding spaces and any line breaks so only the register
                // text is left.
                var regVarableStr = match.Value.Trim('{').Trim('}').Trim().Replace("\r", "").Replace("\n", "");
                // A reference that is empty after trimming, such as "{ }", gets no parameter, and
                // its braces stay in the body unchanged.
                if (regVarableStr.Length<=0)
                {
                    continue;
                }
                var paraStr = $"p{intStr}";
                var regVariable = VariableAnalysis(regVarableStr);
                dic.Add(paraStr, regVariable);
                // Replace swaps every occurrence of the same braced text, so "{A}+{A}" becomes
                // "p1+p1"; the second match still adds p2 to the dictionary, a name that no longer
                // appears in the body.
                newExpressionStr = newExpressionStr.Replace(match.Value, paraStr);
                intStr++;
            }

            return new RegExpression() { ExpressionBody = newExpressionStr, RegVariables=dic };
        }

        /// <summary>
        /// 变量转换
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        static RegVariable VariableAnalysis(string str)
        {
            // Splits on '.': "Tank.Level" gives Name "Tank" and Property "Level"; without a dot
            // Property stays null, and any parts after the second are dropped.
            var strs = str.Split('.');
            var regV = new RegVariable { Name = strs[0] };
            if (strs.Length>1)
            {
                regV.Property = strs[1];
            }
            return regV;
        }

        /// <summary>
        /// Parsed expression, cached by the first call that parses successfully; later calls reuse
        /// it, so the parameter names and types from that first run stay fixed, and setting it to
        /// null makes the next call parse again.
        /// </summary>
        public Lambda Lambda { get; set; }

        /// <summary>
        /// 计算表达式
        /// </summary>
        /// <param name="device"></param>
        /// <param name="writeBackReg"></param>
        public void ExcuteExpression(BaseDevice device,RegInfo writeBackReg)
        {
            try
            {
                if (ExpressionBody != null)
                {
                    List<Parameter> paraList = new List<Parameter>();
                    //拼装参数
                    foreach (var para in RegVariables)
                    {
                        // The device indexer finds the register by name and GetValue reads the
                        // named property, which is null when the reference had no dot; a failure
                        // here goes to the catch, and nothing is written back.
                        var regValue = device[para.Value.Name].GetValue(para.Value.Property);
                        //拼装获取基础参数值
                        paraList.Add(new Parameter(para.Key, regValue));
                    }
                    // The same array feeds Parse, which takes the parameter names and types from
                    // it, and Invoke, which supplies the current values.
                    var paraArray = paraList.ToArray();

                    //执行
                    if (Lambda == null)
                    {
                        var interpreter = new Interpreter();
                        // If Parse throws, Lambda stays null, so the next call tries to parse
                        // again.
                        Lambda = interpreter.Parse(ExpressionBody, paraArray);
                    }

                    if (Lambda != null)
                    {
                        // The result is written in its string form, formatted with the current
                        // culture; for example a double 12.5 becomes "12.5".
                        var result = Lambda.Invoke(paraArray);
                        //回写数值到寄存器
                        if (writeBackReg!=null)
                        {
                             writeBackReg?.WriteReg($"{result}");
                        }
                        else
                        {
                            $"表达式:{ExpressionBody} 的回写地址为空".PrintDebugLine();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                $"表达式执行错误,设备:{device.DeviceID},{$"变量:{string.Join(",",RegVariables.Values.Select(t=>t.Name))}\r\n错误信息:{ex}"}".PrintTraceError();
            }
        }

        /// <summary>
        /// Resolves the write-back register by name and delegates; a null or empty name passes
        /// null, and the other overload then prints a debug line instead of writing.
        /// </summary>
        public void ExcuteExpression(BaseDevice device,string writeBackRegName)
        {
            try
            {
                RegInfo writeBackReg = null;
                if (!string.IsNullOrEmpty(writeBackRegName))
                {
                    // If the indexer throws for this name, the catch below traces it and the
                    // expression is not evaluated.
                    writeBackReg = device[writeBackRegName];
                }
                this.ExcuteExpression(device, writeBackReg);
            }
            catch (Exception ex)
            {
                $"{ex}".PrintTraceError();
            }
        }
    }

    /// <summary>
    /// 变量类型
    /// </summary>
    public class RegVariable
    {
        /// <summary>
        /// 绑定的名称
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// 设备的属性
        /// </summary>
        public string Property { get; set; }
    }
}
