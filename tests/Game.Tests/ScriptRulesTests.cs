/*
 * Plain xUnit facts, with no Player. CsvParser reads a TextAsset built from a string literal.
 * EvalFunction works on a flag dictionary passed by ref, which EvalSubstitute writes into.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

// The rules that the scenario scripts and the data tables rest on: CsvParser splits the tables,
// EvalFunction evaluates [eval] and [if] expressions over the flags.
public class CsvParserTests
{
    static CsvParser Parse(string text) { return new CsvParser(new TextAsset(text)); }

    [Fact]
    public void SplitsRowsAndColumns()
    {
        var csv = Parse("a,b,c\n1,2,3\n");
        // The trailing newline adds no row, so "a,b,c\n1,2,3\n" gives 2 rows.
        Assert.Equal(2, csv.getRowNum());
        Assert.Equal(3, csv.getColNum());
        Assert.Equal("c", csv.getValue(0, 2));
        // Indexes are row then column, counted from 0, so (1, 1) is the cell "2".
        Assert.Equal(2, csv.getValueAsInt(1, 1));
    }

    [Fact]
    public void KeepsCommasInsideQuotes()
    {
        var csv = Parse("name,\"Hello, world\",x");
        Assert.Equal(3, csv.getColNum());
        // The quotes are stripped and the comma inside them is kept.
        Assert.Equal("Hello, world", csv.getValue(0, 1));
    }

    [Fact]
    public void ReadsEmptyCellsAsZeroAndOnlyLowerFalseAsFalse()
    {
        var csv = Parse(",false,False");
        Assert.Equal(0, csv.getValueAsInt(0, 0));
        Assert.False(csv.getValueAsBool(0, 1));
        // Only lowercase "false" reads as false, so "False" is true.
        Assert.True(csv.getValueAsBool(0, 2));
    }
}

public class EvalFunctionTests
{
    static Dictionary<string, int> Vars()
    {
        // sf.b is 0, so it counts as false when used alone.
        return new Dictionary<string, int> { { "f.a", 3 }, { "sf.b", 0 } };
    }

    [Fact]
    public void MultiplicationBindsTighterThanAddition()
    {
        var v = Vars();
        // Multiplication first gives 2 + 12 = 14.
        Assert.Equal(14, EvalFunction.EvalInt("2 + 3 * 4", ref v));
        Assert.Equal(-3, EvalFunction.EvalInt("-3", ref v));
        Assert.Equal(2, EvalFunction.EvalInt("f.a - 1", ref v));
    }

    [Fact]
    public void ParenthesesAreEvaluatedFirst()
    {
        var v = Vars();
        Assert.Equal(20, EvalFunction.EvalInt("(2+3)*4", ref v));
        Assert.True(EvalFunction.EvalBoolean("(f.a+1)==4", ref v));
        Assert.Equal(19, EvalFunction.EvalInt("((2+3)*4)-1", ref v));
        Assert.True(EvalFunction.EvalBoolean("((f.a+1)*2)==8", ref v));
        // (0 || 3) is true, and f.a==3 is true.
        Assert.True(EvalFunction.EvalBoolean("(sf.b || f.a) && f.a==3", ref v));
    }

    [Fact]
    public void ANegativeGroupKeepsItsSign()
    {
        var v = Vars();
        // 5-(0-3) becomes 5-(-3) = 8, and 6/(1-4) becomes 6/-3 = -2.
        Assert.Equal(8, EvalFunction.EvalInt("5-(0-3)", ref v));
        Assert.Equal(-6, EvalFunction.EvalInt("2*(0-f.a)", ref v));
        Assert.Equal(-2, EvalFunction.EvalInt("6/(1-4)", ref v));
    }

    [Fact]
    public void ComparesWithEachOperator()
    {
        var v = Vars();
        Assert.True(EvalFunction.EvalBoolean("f.a == 3", ref v));
        Assert.True(EvalFunction.EvalBoolean("f.a >= 3", ref v));
        Assert.False(EvalFunction.EvalBoolean("f.a > 3", ref v));
        Assert.True(EvalFunction.EvalBoolean("f.a <= 3", ref v));
        Assert.False(EvalFunction.EvalBoolean("f.a < 3", ref v));
        Assert.True(EvalFunction.EvalBoolean("f.a != 4", ref v));
    }

    [Fact]
    public void FoldsAndOrLeftToRight()
    {
        var v = Vars();
        Assert.True(EvalFunction.EvalBoolean("f.a==3 && sf.b==0", ref v));
        Assert.False(EvalFunction.EvalBoolean("f.a==3 && sf.b==1", ref v));
        Assert.True(EvalFunction.EvalBoolean("f.a==1 || sf.b==0", ref v));
        // no precedence: (true || true) && false
        Assert.False(EvalFunction.EvalBoolean("f.a==3 || f.a==3 && sf.b==1", ref v));
    }

    [Fact]
    public void UnknownNamesAreFalseAndZero()
    {
        var v = Vars();
        // An unset flag is false and 0, and a nonzero flag such as f.a is true.
        Assert.False(EvalFunction.EvalBoolean("f.unset", ref v));
        Assert.Equal(0, EvalFunction.EvalInt("f.unset", ref v));
        Assert.True(EvalFunction.EvalBoolean("f.a", ref v));
    }

    [Fact]
    public void AssignmentStoresTheValueAndReportsIt()
    {
        var v = Vars();
        string changed = null;
        // f.a * 2 is 3 * 2 = 6; it is stored under sf.b, and the callback gets the key and the
        // value.
        EvalFunction.EvalSubstitute("sf.b = f.a * 2", ref v, (k, x) => changed = k + "=" + x);
        Assert.Equal(6, v["sf.b"]);
        Assert.Equal("sf.b=6", changed);
        // A comparison on the right stores 1 for true and adds the new key f.c; no callback is
        // passed here.
        EvalFunction.EvalSubstitute("f.c = f.a > 2", ref v);
        Assert.Equal(1, v["f.c"]);
    }
}
