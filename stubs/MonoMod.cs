// Stand-in for MonoMod.Cil (over the real Mono.Cecil) and HookGen's hooks into Rain World.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Mono.Cecil;
using Mono.Cecil.Cil;
using MonoMod.Cil;

namespace MonoMod.Cil
{
    public class ILContext(MethodBase method)
    {
        public delegate void Manipulator(ILContext il);
        /// <summary>
        /// Edits made through this context change only a Cecil copy read from the assembly file, so
        /// the running method never changes, unlike MonoMod's IL hooks.
        /// </summary>
        public MethodDefinition Method { get; } = (MethodDefinition)ModuleDefinition.ReadModule(method.Module.Assembly.Location).LookupToken(method.MetadataToken);
        public override string ToString() => string.Join(Environment.NewLine, Method.Body.Instructions);
    }

    public class ILCursor(ILContext context)
    {
        public static readonly List<Delegate> Delegates = new();
        Instruction labelTarget;
        public int Index { get; set; }
        IList<Instruction> Instrs => context.Method.Body.Instructions;

        public bool TryGotoNext(params Func<Instruction, bool>[] predicates)
        {
            for (int i = Index; i + predicates.Length <= Instrs.Count; i++)
                if (predicates.Select((predicate, j) => predicate(Instrs[i + j])).All(match => match))
                {
                    Index = i;
                    return true;
                }
            return false;
        }

        public void MoveAfterLabels() => labelTarget = Instrs[Index];

        public void Emit(OpCode opcode) => Insert(Instruction.Create(opcode));

        public static R Invoke<A, B, R>(A a, B b, int index) => ((Func<A, B, R>)Delegates[index])(a, b);

        /// <summary>
        /// Only two-parameter Func delegates work here, and they are called by index from the
        /// static list, unlike MonoMod, which also takes Action and other delegate shapes.
        /// </summary>
        public void EmitDelegate<T>(T cb) where T : Delegate
        {
            Insert(Instruction.Create(OpCodes.Ldc_I4, Delegates.Count));
            Insert(Instruction.Create(OpCodes.Call, context.Method.Module.ImportReference(typeof(ILCursor).GetMethod(nameof(Invoke)).MakeGenericMethod(typeof(T).GetGenericArguments()))));
            Delegates.Add(cb);
        }

        void Insert(Instruction instr)
        {
            foreach (var branch in Instrs.Where(branch => labelTarget != null && branch.Operand == labelTarget))
                branch.Operand = instr;
            Instrs.Insert(Index++, instr);
        }
    }

    public static class ILPatternMatchingExt
    {
        public static bool MatchLdsfld(this Instruction instr, Type type, string name) => instr.MatchLdsfld(out var field) && field.Name == name && field.DeclaringType.Name == type.Name;
        public static bool MatchLdsfld(this Instruction instr, out FieldReference value) => Match(instr, out value, OpCodes.Ldsfld);
        public static bool MatchCall(this Instruction instr, MethodBase method) => instr.MatchCall(out var called) && called.Name == method.Name && called.DeclaringType.Name == method.DeclaringType.Name;
        public static bool MatchCall(this Instruction instr, out MethodReference value) => Match(instr, out value, OpCodes.Call);
        public static bool MatchBrfalse(this Instruction instr, out Instruction value) => Match(instr, out value, OpCodes.Brfalse, OpCodes.Brfalse_S);
        public static bool MatchBrtrue(this Instruction instr, out Instruction value) => Match(instr, out value, OpCodes.Brtrue, OpCodes.Brtrue_S);
        /// <summary>
        /// Only ldarg.0 to ldarg.3 match here, while MonoMod also matches the ldarg.s and ldarg
        /// forms.
        /// </summary>
        public static bool MatchLdarg(this Instruction instr, int value) => value < 4 && instr.OpCode.Code == Code.Ldarg_0 + value;

        static bool Match<T>(Instruction instr, out T value, params OpCode[] opcodes) where T : class =>
            (value = opcodes.Contains(instr.OpCode) ? instr.Operand as T : null) != null;
    }
}

namespace On
{
    public static class Player
    {
        public delegate void orig_Regurgitate(global::Player self);
        public delegate bool orig_GraspsCanBeCrafted(global::Player self);
        public delegate void orig_SpitUpCraftedObject(global::Player self);
        public static Action<orig_Regurgitate, global::Player> Regurgitate;
        public static Func<orig_GraspsCanBeCrafted, global::Player, bool> GraspsCanBeCrafted;
        public static Action<orig_SpitUpCraftedObject, global::Player> SpitUpCraftedObject;
    }

    public static class RegionGate
    {
        public delegate bool orig_customOEGateRequirements(global::RegionGate self);
        public static Func<orig_customOEGateRequirements, global::RegionGate, bool> customOEGateRequirements;
    }

    public static class RegionState
    {
        public delegate void orig_AdaptWorldToRegionState(global::RegionState self);
        public static Action<orig_AdaptWorldToRegionState, global::RegionState> AdaptWorldToRegionState;
    }
}

namespace IL
{
    public static class Player
    {
        /// <summary>
        /// Adding runs the manipulator at once on a fresh context, and removing does nothing,
        /// unlike HookGen, where removing undoes the hook.
        /// </summary>
        public static event ILContext.Manipulator GrabUpdate { add => value(Context(nameof(GrabUpdate))); remove { } }
        public static event ILContext.Manipulator CanIPickThisUp { add => value(Context(nameof(CanIPickThisUp))); remove { } }
        static ILContext Context(string method) => new(typeof(global::Player).GetMethod(method));
    }
}
