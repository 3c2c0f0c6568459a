/*
 * Evaluates small expression strings against a dictionary of named int variables. EvalInt gives
 * numbers, EvalBoolean gives truth values, and EvalSubstitute assigns a result to a variable. Each
 * evaluator removes spaces and reduces brackets, innermost first, by replacing each group with the
 * text EvalSub returns. It then splits the rest at its lowest-precedence operators, found by
 * FindOperators, and recurses on the pieces. Leaves are int literals, variable names, true/false
 * spellings or RANDOM with a bound, and unknown names log a warning and count as 0 or false.
 */
using UnityEngine;
using System.Collections.Generic;

class EvalFunction
{
    /// <summary>
    /// One operator occurrence holds its text, its start and block_str, the operand text up to the
    /// next operator, which FindOperators fills in.
    /// </summary>
    class OperatorInfo
    {
        public string operator_str;
        public string block_str;
        public int start_index;

        public OperatorInfo(string operator_str, int start_index)
        {
            this.operator_str = operator_str;
            this.start_index = start_index;
        }
        public int StartIndex { get { return start_index; } }
        public int EndIndex { get { return start_index + operator_str.Length; } }
    }

    /// <summary>
    /// Evaluates the text of one bracket group: a comparison or a logical group gives True or
    /// False, anything else an int.
    /// </summary>
    static string EvalSub(string exp, ref Dictionary<string, int> value_list)
    {
        if (exp.IndexOf("(") != -1)
        {
            string args = exp.Substring(exp.IndexOf("("), exp.IndexOf(")"));
            exp = exp.Replace(args, EvalSub(args, ref value_list));
        }
        if (exp.IndexOf("<") != -1 || exp.IndexOf(">") != -1 || exp.IndexOf("==") != -1 || exp.IndexOf("!=") != -1 || exp.IndexOf("||") != -1 || exp.IndexOf("&&") != -1)
            return EvalBoolean(exp, ref value_list).ToString();
        else
            return EvalInt(exp, ref value_list).ToString();
    }

    /// <summary>
    /// Returns every match of the given operators in position order, with the text after each as
    /// block_str; the caller evaluates the text before the first match itself. In a&lt;=3 both
    /// &lt;= and &lt; start at 1. &lt;= sorts first, the overlapping &lt; is removed, and block_str
    /// is 3.
    /// </summary>
    static List<OperatorInfo> FindOperators(string exp, params string[] operators)
    {
        List<OperatorInfo> operators_info_list = new List<OperatorInfo>();
        var operators_list = new List<string>(operators);

        // すべての演算子を探す
        foreach (var op in operators)
        {
            int last_index = 0;
            while (true)
            {
                int index = exp.IndexOf(op, last_index);
                if (index == -1) break;
                // A "-" straight after another operator is the sign of the number after it.
                if (op != "-" || index == 0 || "+-*/".IndexOf(exp[index - 1]) == -1) operators_info_list.Add(new OperatorInfo(op, index));
                last_index = index + op.Length;
            }
        }

        // 演算子を引数毎に分けたリストにする
        operators_info_list.Sort((OperatorInfo a, OperatorInfo b) => {
            // Sort key is position times 100 plus the operator's place in the argument list, so
            // position decides and list order breaks ties.
            return (a.start_index * 100 + operators_list.IndexOf(a.operator_str)) - (b.start_index * 100 + operators_list.IndexOf(b.operator_str));
        }
        );

        for (int i = 0; i < operators_info_list.Count; i++)
        {
            // Drops a match that begins inside the one before it, such as the > inside >=.
            if (i != operators_info_list.Count - 1 && operators_info_list[i + 1].StartIndex < operators_info_list[i].EndIndex)
            {
                operators_info_list.RemoveAt(i + 1);
            }
        }

        // Each operand runs from the end of its operator to the start of the next, or to the end
        // of the text for the last one.
        for (int i = 0; i < operators_info_list.Count; i++)
        {
            if (i != operators_info_list.Count - 1)
                operators_info_list[i].block_str = exp.Substring(operators_info_list[i].EndIndex, operators_info_list[i + 1].StartIndex - operators_info_list[i].EndIndex);
            else
                operators_info_list[i].block_str = exp.Substring(operators_info_list[i].EndIndex);
        }
        return operators_info_list;
    }

    /// <summary>
    /// Splits at || and &amp;&amp; before comparisons, so a&gt;1&amp;&amp;b&lt;2 becomes a&gt;1 and
    /// b&lt;2. The two logical operators share one level and combine left to right, so
    /// a||b&amp;&amp;c is (a||b)&amp;&amp;c.
    /// </summary>
    public static bool EvalBoolean(string exp, ref Dictionary<string, int> value_list)
    {
        exp = exp.Replace(" ", string.Empty);

        // Innermost first: the last "(" is paired with the first ")" after it.
        while (exp.IndexOf("(") != -1)
        {
            string args = exp.Substring(exp.LastIndexOf("(") + 1, exp.IndexOf(")", exp.LastIndexOf("(")) - exp.LastIndexOf("(") - 1);
            // For (2+3)*4, args is 2+3, EvalSub turns it into 5 and the text becomes 5*4; a
            // bracketed comparison is replaced by True or False.
            exp = exp.Replace("(" + args + ")", EvalSub(args, ref value_list));
        }

        #region OR,AND
        if (exp.IndexOf("||") != -1 || exp.IndexOf("&&") != -1)
        {
            List<OperatorInfo> operators_info_list = FindOperators(exp, "||", "&&");
            bool value = EvalBoolean(exp.Substring(0, operators_info_list[0].StartIndex), ref value_list);
            foreach (var info in operators_info_list)
            {
                if (info.operator_str == "||")
                {
                    value = value || EvalBoolean(info.block_str, ref value_list);
                }
                else if (info.operator_str == "&&")
                {
                    value = value && EvalBoolean(info.block_str, ref value_list);
                }

            }
            return value;
        }
        #endregion

        else if (exp.IndexOf("<") != -1 || exp.IndexOf(">") != -1 || exp.IndexOf("==") != -1 || exp.IndexOf(">=") != -1 || exp.IndexOf("<=") != -1 || exp.IndexOf("!=") != -1)
        {
            List<OperatorInfo> operators_info_list = FindOperators(exp, "==", ">=", "<=", ">", "<", "!=");
            // Only the first comparison is used: the left side is the text before it and the right
            // side is its block_str, both evaluated as ints.
            int left = EvalInt(exp.Substring(0, operators_info_list[0].StartIndex), ref value_list);
            if (operators_info_list[0].operator_str == ">") { return left > EvalInt(operators_info_list[0].block_str, ref value_list); }
            else if (operators_info_list[0].operator_str == "<") { return left < EvalInt(operators_info_list[0].block_str, ref value_list); }
            else if (operators_info_list[0].operator_str == "==") { return left == EvalInt(operators_info_list[0].block_str, ref value_list); }
            else if (operators_info_list[0].operator_str == ">=") { return left >= EvalInt(operators_info_list[0].block_str, ref value_list); }
            else if (operators_info_list[0].operator_str == "<=") { return left <= EvalInt(operators_info_list[0].block_str, ref value_list); }
            else if (operators_info_list[0].operator_str == "!=") { return left != EvalInt(operators_info_list[0].block_str, ref value_list); }

        }

        else if (exp == "true" || exp == "TRUE" || exp == "True")
        {
            return true;
        }

        else if (exp == "false" || exp == "FALSE" || exp == "False")
        {
            return false;
        }

        else if (value_list.ContainsKey(exp))
        {
            // A bare variable name is true when its value is non-zero.
            return value_list[exp] != 0;
        }

        Debug.LogWarning("不明な識別子です : " + exp);
        return false;
    }

    /// <summary>
    /// Splitting at + and - before * and / gives * and / the higher precedence, so 2+3*4 splits
    /// into 2 and 3*4 and gives 2 + 12 = 14. Operators at one level apply left to right, so 8-2-1
    /// gives 5.
    /// </summary>
    public static int EvalInt(string exp, ref Dictionary<string, int> value_list)
    {
        exp = exp.Replace(" ", string.Empty);

        while (exp.IndexOf("(") != -1)
        {
            string args = exp.Substring(exp.LastIndexOf("(") + 1, exp.IndexOf(")", exp.LastIndexOf("(")) - exp.LastIndexOf("(") - 1);
            exp = exp.Replace("(" + args + ")", EvalSub(args, ref value_list));
        }

        #region + -
        // The test uses FindOperators so that a minus right after another operator, as in 3*-2, is
        // not a split point.
        if (FindOperators(exp, "+", "-").Count > 0)
        {
            List<OperatorInfo> operators_info_list = FindOperators(exp, "+", "-");
            int value = EvalInt(exp.Substring(0, operators_info_list[0].StartIndex), ref value_list);
            foreach (var info in operators_info_list)
            {
                if (info.operator_str == "+")
                {
                    value += EvalInt(info.block_str, ref value_list);
                }
                else if (info.operator_str == "-")
                {
                    value -= EvalInt(info.block_str, ref value_list);
                }
            }
            return value;
        }
        #endregion

        #region * /
        else if (exp.IndexOf("*") != -1 || exp.IndexOf("/") != -1)
        {
            List<OperatorInfo> operators_info_list = FindOperators(exp, "*", "/");
            int value = EvalInt(exp.Substring(0, operators_info_list[0].StartIndex), ref value_list);
            foreach (var info in operators_info_list)
            {
                if (info.operator_str == "*")
                {
                    value *= EvalInt(info.block_str, ref value_list);
                }
                else if (info.operator_str == "/")
                {
                    // Integer division truncates toward zero, so 7/2 gives 3, and a divisor that
                    // evaluates to 0 throws.
                    value /= EvalInt(info.block_str, ref value_list);
                }
            }
            return value;
        }
        #endregion

        int parsed_value;
        // Leaves are tried in this order: int literal, variable, the true/false spellings, then
        // RANDOM. True and False are the texts EvalSub produces for a bracketed comparison.
        if (int.TryParse(exp, out parsed_value))
        {
            return parsed_value;
        }

        else if (value_list.ContainsKey(exp))
        {
            return value_list[exp];
        }

        else if (exp == "true" || exp == "TRUE" || exp == "True")
        {
            return 1;
        }

        else if (exp == "false" || exp == "FALSE" || exp == "False")
        {
            return 0;
        }

        else if (exp.IndexOf("RANDOM") == 0)
        {
            // RANDOMn gives an int from 0 to n - 1, since the int overload of Random.Range
            // excludes its maximum; the text after the six letters must parse as an int.
            return Random.Range(0, int.Parse(exp.Substring(6)));
        }

        Debug.LogWarning("不明な識別子です. : " + exp);
        return 0;
    }

    /// <summary>
    /// Assigns the value of the text right of the first = to the variable named on its left,
    /// creating it if absent, then reports both through on_changed. With hp at 10, hp=hp-3 stores
    /// 7. x=a==b stores 1 or 0 because the right side holds a comparison. Text with no = changes
    /// nothing.
    /// </summary>
    public static void EvalSubstitute(string exp, ref Dictionary<string, int> value_list, System.Action<string, int> on_changed = null)
    {
        exp = exp.Replace(" ", string.Empty);
        if (exp.IndexOf("=") != -1)
        {
            List<OperatorInfo> operators_info_list = FindOperators(exp, '='.ToString());
            string left_side = exp.Substring(0, operators_info_list[0].StartIndex);
            int right_side_value = 0;
            if (exp.IndexOf("<") != -1 || exp.IndexOf(">") != -1 || exp.IndexOf("==") != -1 || exp.IndexOf("!=") != -1)
            {
                right_side_value = EvalBoolean(exp.Substring(operators_info_list[0].EndIndex), ref value_list) ? 1 : 0;
            }
            else
            {
                right_side_value = EvalInt(exp.Substring(operators_info_list[0].EndIndex), ref value_list);
            }
            value_list[left_side] = right_side_value;
            if (on_changed != null) on_changed(left_side, right_side_value);
        }


        return;
    }
}
