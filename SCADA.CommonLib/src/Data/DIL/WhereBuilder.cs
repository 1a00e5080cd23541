using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Reflection;

namespace SCADA.CommonLib.Data.DIL
{
    /// <summary>
    /// 把Linq条件表达式转换为带参数的SQL条件
    /// </summary>
    public class WhereBuilder
    {
        private readonly BaseDataHelper so;
        private Dictionary<string, object> parameters;

        public WhereBuilder(BaseDataHelper so)
        {
            this.so = so;
        }

        /// <summary>
        /// 转换结果:Sql为条件语句(空条件为"1=1")，Parameters的键为带前缀的参数名
        /// </summary>
        public class WherePart
        {
            public string Sql { get; set; }

            public Dictionary<string, object> Parameters { get; set; }
        }

        public WherePart ToSql<T>(Expression<Func<T, bool>> expression)
        {
            parameters = new Dictionary<string, object>();
            var sql = expression == null ? "1=1" : Visit(expression.Body, true);
            return new WherePart { Sql = sql, Parameters = parameters };
        }

        private string Visit(Expression expression, bool isPredicate)
        {
            switch (expression.NodeType)
            {
                case ExpressionType.AndAlso:
                    return Binary((BinaryExpression)expression, "AND");
                case ExpressionType.OrElse:
                    return Binary((BinaryExpression)expression, "OR");
                case ExpressionType.Not:
                    return "(NOT " + Visit(((UnaryExpression)expression).Operand, true) + ")";
                case ExpressionType.Convert:
                case ExpressionType.ConvertChecked:
                    return Visit(((UnaryExpression)expression).Operand, isPredicate);
                case ExpressionType.Equal:
                case ExpressionType.NotEqual:
                    return Compare((BinaryExpression)expression);
                case ExpressionType.GreaterThan:
                    return Binary((BinaryExpression)expression, ">");
                case ExpressionType.GreaterThanOrEqual:
                    return Binary((BinaryExpression)expression, ">=");
                case ExpressionType.LessThan:
                    return Binary((BinaryExpression)expression, "<");
                case ExpressionType.LessThanOrEqual:
                    return Binary((BinaryExpression)expression, "<=");
                case ExpressionType.Call:
                    return Call((MethodCallExpression)expression);
                case ExpressionType.MemberAccess:
                    {
                        var member = (MemberExpression)expression;
                        if (IsColumn(member))
                        {
                            var column = so.GetFiledName(GetColumnName(member.Member));
                            // 布尔列单独作为条件时(t=>t.IsEnable)等于1
                            return isPredicate ? "(" + column + "=" + AddParameter(1) + ")" : column;
                        }
                        return Value(expression, isPredicate);
                    }
                case ExpressionType.Parameter:
                    throw new NotSupportedException($"不支持的条件:{expression}");
                default:
                    return Value(expression, isPredicate);
            }
        }

        private string Binary(BinaryExpression expression, string op)
        {
            return "(" + Visit(expression.Left, op == "AND" || op == "OR") + " " + op + " " + Visit(expression.Right, op == "AND" || op == "OR") + ")";
        }

        private string Compare(BinaryExpression expression)
        {
            var isEqual = expression.NodeType == ExpressionType.Equal;
            if (IsNullConstant(expression.Right))
            {
                return "(" + Visit(expression.Left, false) + (isEqual ? " IS NULL)" : " IS NOT NULL)");
            }
            if (IsNullConstant(expression.Left))
            {
                return "(" + Visit(expression.Right, false) + (isEqual ? " IS NULL)" : " IS NOT NULL)");
            }
            return Binary(expression, isEqual ? "=" : "<>");
        }

        private string Call(MethodCallExpression call)
        {
            var name = call.Method.Name;
            if (call.Object != null && call.Object.Type == typeof(string) && IsColumnExpression(call.Object)
                && (name == "Contains" || name == "StartsWith" || name == "EndsWith"))
            {
                var value = Evaluate(call.Arguments[0]);
                var pattern = name == "Contains" ? $"%{value}%" : name == "StartsWith" ? $"{value}%" : $"%{value}";
                return "(" + Visit(call.Object, false) + " LIKE " + AddParameter(pattern) + ")";
            }
            if (name == "Contains")
            {
                // list.Contains(t.A) 或 Enumerable.Contains(list, t.A) => A IN (...)
                Expression listExpression = call.Object ?? call.Arguments[0];
                Expression itemExpression = call.Object == null ? call.Arguments[1] : call.Arguments[0];
                if (IsColumnExpression(itemExpression) && !IsColumnExpression(listExpression))
                {
                    var names = new List<string>();
                    foreach (var item in (IEnumerable)Evaluate(listExpression))
                    {
                        names.Add(AddParameter(item));
                    }
                    return names.Count == 0 ? "(1=0)" : "(" + Visit(itemExpression, false) + " IN (" + string.Join(",", names) + "))";
                }
            }
            if (name == "IsNullOrEmpty" && call.Method.DeclaringType == typeof(string))
            {
                var column = Visit(call.Arguments[0], false);
                return "(" + column + " IS NULL OR " + column + "='')";
            }
            return Value(call, false);
        }

        private string Value(Expression expression, bool isPredicate)
        {
            var value = Evaluate(expression);
            if (isPredicate && value is bool b)
            {
                return b ? "1=1" : "1=0";
            }
            return AddParameter(value);
        }

        private string AddParameter(object value)
        {
            if (value is bool b)
            {
                value = b ? 1 : 0;
            }
            else if (value is Enum)
            {
                value = Convert.ToInt32(value);
            }
            var name = so.GetParameterName("w" + parameters.Count);
            parameters.Add(name, value ?? DBNull.Value);
            return name;
        }

        private static object Evaluate(Expression expression)
        {
            if (expression is ConstantExpression constant)
            {
                return constant.Value;
            }
            return Expression.Lambda(expression).Compile().DynamicInvoke();
        }

        private static bool IsNullConstant(Expression expression)
        {
            while (expression.NodeType == ExpressionType.Convert)
            {
                expression = ((UnaryExpression)expression).Operand;
            }
            return expression is ConstantExpression c && c.Value == null;
        }

        /// <summary>
        /// 是否为lambda参数的属性(即表字段)
        /// </summary>
        private static bool IsColumn(MemberExpression member)
        {
            return member.Expression != null && member.Expression.NodeType == ExpressionType.Parameter;
        }

        private static bool IsColumnExpression(Expression expression)
        {
            while (expression.NodeType == ExpressionType.Convert)
            {
                expression = ((UnaryExpression)expression).Operand;
            }
            return expression is MemberExpression member && IsColumn(member);
        }

        private static string GetColumnName(MemberInfo member)
        {
            return member is PropertyInfo property ? BaseDB.GetColumnName(property) : member.Name;
        }
    }
}
