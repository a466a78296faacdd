// Stand-in for PlayMaker (HutongGames.PlayMaker variable types): FsmFloat, FsmBool, FsmString, FsmGameObject,
// FsmVector3 hold a Value; an action field and an FSM variable share a value by holding the same instance
// (see Fsm.AddVariable). FsmOwnerDefault names the FSM's owner or another GameObject.
using UnityEngine;

namespace HutongGames.PlayMaker
{
    /// <summary>A variable an FSM can look up by name.</summary>
    public abstract class NamedVariable
    {
        public string Name { get; set; }

        protected NamedVariable() { }
        protected NamedVariable(string name) { Name = name; }

        public override string ToString() => Name;
    }

    [System.Serializable]
    public class FsmFloat : NamedVariable
    {
        public float Value { get; set; }

        public FsmFloat() { }
        public FsmFloat(string name) : base(name) { }

        public static implicit operator FsmFloat(float value) => new FsmFloat { Value = value };
    }

    [System.Serializable]
    public class FsmBool : NamedVariable
    {
        public bool Value { get; set; }

        public FsmBool() { }
        public FsmBool(string name) : base(name) { }

        public static implicit operator FsmBool(bool value) => new FsmBool { Value = value };
    }

    [System.Serializable]
    public class FsmString : NamedVariable
    {
        public string Value { get; set; }

        public FsmString() { }
        public FsmString(string name) : base(name) { }

        public static implicit operator FsmString(string value) => new FsmString { Value = value };
    }

    [System.Serializable]
    public class FsmGameObject : NamedVariable
    {
        public GameObject Value { get; set; }

        public FsmGameObject() { }
        public FsmGameObject(string name) : base(name) { }

        public static implicit operator FsmGameObject(GameObject value) => new FsmGameObject { Value = value };
    }

    [System.Serializable]
    public class FsmVector3 : NamedVariable
    {
        public Vector3 Value { get; set; }

        public FsmVector3() { }
        public FsmVector3(string name) : base(name) { }

        public static implicit operator FsmVector3(Vector3 value) => new FsmVector3 { Value = value };
    }

    public enum OwnerDefaultOption
    {
        UseOwner = 0,
        SpecifyGameObject
    }

    /// <summary>
    /// The FSM's own GameObject (UseOwner, the default) or the one in GameObject (SpecifyGameObject).
    /// Read through Fsm.GetOwnerDefaultTarget.
    /// </summary>
    [System.Serializable]
    public class FsmOwnerDefault
    {
        public OwnerDefaultOption OwnerOption { get; set; }
        public FsmGameObject GameObject { get; set; }

    }
}
