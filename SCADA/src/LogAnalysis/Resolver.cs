/*
 * Extracts typed values from text lines with regular expressions. A Resolver scans the lines in
 * Body from StartLine to EndLine, starting each line at StartIndex, keeps the first match of
 * Pattern on each line and converts it to T with Convert.ChangeType. Derived resolvers build
 * Pattern from the data type's character class: a value after a fixed header, a value before a
 * fixed terminator, or a fixed-length slice at a fixed line and column. ResolveFirst and
 * ResolveLast pick one value from the resulting list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace SCADA.LogAnalysis
{
    public class Resolver<T>
    {
        /// <summary>
        /// 参数名称
        /// </summary>
        public string? ParameterName { get; set; }
        /// <summary>
        /// 匹配值
        /// </summary>
        protected string ValueBody { get; set; } = @"\S";
        /// <summary>
        /// 解析器类型
        /// </summary>
        public ResolverType ResolverType { get; set; } = ResolverType.FileContent;
        /// <summary>
        /// 解析器开始行
        /// </summary>
        public int StartLine { get; set; } = -1;
        /// <summary>
        /// 解析器结束行
        /// </summary>
        public int EndLine { get; set; } = -1;

        /// <summary>
        /// Chooses the character class used to build Pattern; a data type not listed keeps the
        /// default visible-character class. Numerical matches a whole signed decimal number, while
        /// each other class matches one character and gets its repeat count from the derived
        /// pattern.
        /// </summary>
        public Resolver(string parameterName, ResolverDataType dataType)
        {
            switch (dataType)
            {
                case ResolverDataType.AllChar:
                    this.ValueBody = ".";
                    break;
                case ResolverDataType.VisibleChar:
                    this.ValueBody = @"\S";
                    break;
                case ResolverDataType.NoVisibleChar:
                    this.ValueBody = @"\s";
                    break;
                case ResolverDataType.Numerical:
                    this.ValueBody = @"(\-|\+)?\d+(\.\d+)?";
                    break;
                case ResolverDataType.Number:
                    this.ValueBody = @"\d";
                    break;
                case ResolverDataType.OnlyCharacter:
                    this.ValueBody = @"[a-zA-Z]";
                    break;
                case ResolverDataType.CapitalLetter:
                    this.ValueBody = @"[A-Z]";
                    break;
                case ResolverDataType.SmallLetter:
                    this.ValueBody = @"[a-z]";
                    break;
            }
            ParameterName = parameterName;
        }
        /// <summary>
        /// 匹配模式
        /// </summary>
        protected string Pattern { get; set; }
        /// <summary>
        /// 解析内容
        /// </summary>
        public string[]? Body { get; set; }

        public int StartIndex { get; set; }

        /// <summary>
        /// 解析器
        /// </summary>
        /// <returns></returns>
        public virtual List<T>? Resolve()
        {
            List<T>? resoluts = new List<T>();
            // An EndLine of -1 means "to the end"; it is taken from the current Body on each call.
            int endLine = this.EndLine;
            if(endLine is -1)
            {
                endLine = this.Body.Length;
            }
            // StartLine is the first line index and StartIndex is the column offset inside each
            // line.
            for (int i = Math.Max(0, StartLine); i < Math.Min(endLine, this.Body.Length); i++)
            {
                // A line shorter than StartIndex gives an empty row.
                string row = this.Body[i].Substring(Math.Min(Math.Max(StartIndex, 0), this.Body[i].Length));
                // Only the first match on each line is kept, so a line yields at most one value;
                // text that cannot be converted to T makes ChangeType throw.
                if (Regex.IsMatch(row, this.Pattern))
                {
                    resoluts.Add((T)Convert.ChangeType(Regex.Match(row, this.Pattern).Value, typeof(T)));
                }
            }

            return resoluts;
        }

        /// <summary>
        /// 获取第一个匹配结果
        /// </summary>
        /// <returns></returns>
        public T? ResolveFirst()
        {
            // Gives default(T) when no line matches, for example 0 for int or null for string.
            return this.Resolve().FirstOrDefault();
        }

        /// <summary>
        /// 获取最后一个匹配结果
        /// </summary>
        /// <returns></returns>
        public T? ResolveLast()
        {
            return this.Resolve().LastOrDefault();
        }

    }

    /// <summary>
    /// Matches a value right after a header through a lookbehind, so the header is not part of the
    /// match. The header is inserted as regex text, so any special characters in it act as pattern
    /// syntax.
    /// </summary>
    public class FixedHeaderResolver<T> : Resolver<T>
    {
        private string Header { get; set; }

        private bool ContainHeader { get; set; }

        public FixedHeaderResolver(string parameterName, string header, int length, ResolverDataType dataType = ResolverDataType.VisibleChar, bool containHeader = false)
            : base(parameterName, dataType)
        {
            // Numerical already spans a whole number, so length is ignored here. For example,
            // header "V=" takes 12.5 from "V=12.5A".
            if(dataType == ResolverDataType.Numerical)
            {
                base.Pattern = @"(?<=" + header + ")" + this.ValueBody;
            }
            else
            {
                // Other types repeat the one-character class length times. Header "ID:", length 3
                // and VisibleChar give (?<=ID:)\S{3}, which takes AB1 from "ID:AB12".
                base.Pattern = string.Format(@"(?<={0}){1}{{{2}}}", header, this.ValueBody, length);
            }
            this.Header = header;
            this.ContainHeader = containHeader;
        }

        /// <summary>
        /// 解析器
        /// </summary>
        /// <returns></returns>
        public override List<T>? Resolve()
        {
            // The header is put back in front only when T is string; for any other type
            // containHeader has no effect.
            if (typeof(T) == typeof(string) && ContainHeader)
            {
                List<T>? resoluts = new List<T>();
                var tmpResult = base.Resolve();
                foreach (var row in tmpResult)
                {
                    resoluts.Add((T)Convert.ChangeType(Header + Convert.ChangeType(row, typeof(string))?.ToString(), typeof(T)));
                }
                return resoluts;
            }
            return base.Resolve();
        }
    }

    /// <summary>
    /// Mirror of FixedHeaderResolver: a lookahead requires the terminator after the value without
    /// including it in the match.
    /// </summary>
    public class FixedTerminatorReslover<T> : Resolver<T>
    {
        private string Terminator { get; set; }

        private bool ContainTerminator { get; set; }

        public FixedTerminatorReslover(string parameterName, string terminator, int length, ResolverDataType dataType = ResolverDataType.VisibleChar, bool containTerminator = false)
            : base(parameterName, dataType)
        {
            if(dataType == ResolverDataType.Numerical)
            {
                // For terminator "ms" and Numerical, "t=35ms" yields 35.
                base.Pattern = this.ValueBody + @"(?=" + terminator + ")";
            }
            else
            {
                // VisibleChar, length 2 and terminator ";" give \S{2}(?=;), which takes b7 from
                // "ab7;".
                base.Pattern = string.Format(@"{0}{{{1}}}(?={2})", this.ValueBody, length, terminator);
            }
            this.Terminator = terminator;
            this.ContainTerminator = containTerminator;
        }

        /// <summary>
        /// 解析器
        /// </summary>
        /// <returns></returns>
        public override List<T>? Resolve()
        {
            // The terminator is appended only for string results.
            if (typeof(T) == typeof(string) && ContainTerminator)
            {
                List<T>? resoluts = new List<T>();
                var tmpResult = base.Resolve();
                foreach (var row in tmpResult)
                {
                    resoluts.Add((T)Convert.ChangeType(Convert.ChangeType(row, typeof(string))?.ToString() + Terminator, typeof(T)));
                }
                return resoluts;
            }
            return base.Resolve();
        }
    }

    /// <summary>
    /// Reads a fixed-width slice of any characters, either at one fixed line or, with line -1, from
    /// each line of the range.
    /// </summary>
    public class FixedLocationReslover<T> : Resolver<T>
    {
        private int Len { get; set; }
        private int Line { get; set; }

        public FixedLocationReslover(string parameterName, int len, int line = -1, int startIndex = 0) 
            : base(parameterName, ResolverDataType.AllChar)
        {
            this.Len = len;
            this.Line = line;
            this.StartIndex = startIndex;
            // Any character is allowed, so .{len} only checks that len characters are present.
            base.Pattern = string.Format(@"{0}{{{1}}}", this.ValueBody, len);
        }

        /// <summary>
        /// 解析器
        /// </summary>
        /// <returns></returns>
        public override List<T>? Resolve()
        {
            // Line defaults to -1, which like StartLine and EndLine means no fixed line: every
            // line from StartLine to EndLine is read at StartIndex.
            if (Line < 0)
            {
                return base.Resolve();
            }
            // A line index past the end of Body throws instead of returning an empty list.
            if(this.Body.Length <= Line)
            {
                throw new IndexOutOfRangeException("指定行超出范围");
            }


            List<T>? resoluts = new List<T>();
            // Substring throws if the line has fewer than StartIndex + Len characters. For
            // example, startIndex 3 and len 4 take 1234 from "ID:1234 ok".
            string row = this.Body[Line].Substring(Math.Max(StartIndex, 0), Len);
            if (Regex.IsMatch(row, this.Pattern))
            {
                resoluts.Add((T)Convert.ChangeType(Regex.Match(row, this.Pattern).Value, typeof(T)));
            }

            return resoluts;
        }

    }


}
