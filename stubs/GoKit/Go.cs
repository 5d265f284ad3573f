// Stand-in for GoKit (not GoKit itself): the rule for a tween on a property already tweened.
// No tweens run here; the rule is held for the tweens to read.
public enum DuplicatePropertyRuleType { None, RemoveRunningProperty }

public static class Go
{
    public static DuplicatePropertyRuleType duplicatePropertyRule = DuplicatePropertyRuleType.None;
}
