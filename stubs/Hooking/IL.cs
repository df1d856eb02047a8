// Plain stand-in for the hook library's IL editing: contexts, cursors and labels over Mono.Cecil instructions; manipulators are only recorded.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Mono.Cecil;
using Mono.Cecil.Cil;

namespace MonoMod.Cil
{
    public enum MoveType
    {
        Before,
        After
    }

    public class ILLabel
    {
        public Instruction Target;
    }

    /// <summary>
    /// A method body to edit. The stand-in has no compiled game code, so a context holds no instructions.
    /// </summary>
    public class ILContext
    {
        public delegate void Manipulator(ILContext il);

        /// <summary>
        /// Every manipulator added to an IL event or an ILHook, by the method it edits.
        /// </summary>
        public static readonly List<(string method, Manipulator manipulator)> Recorded = new();

        public readonly List<Instruction> Instrs = new();

        public static void Record(string method, Manipulator manipulator) => Recorded.Add((method, manipulator));
    }

    public class ILCursor
    {
        private readonly ILContext context;

        public int Index;

        public ILCursor(ILContext context)
        {
            this.context = context;
        }

        public bool TryGotoNext(params Func<Instruction, bool>[] predicates) => TryGotoNext(MoveType.Before, predicates);

        public bool TryGotoNext(MoveType moveType, params Func<Instruction, bool>[] predicates)
        {
            var instrs = context.Instrs;
            for (int i = Index; i + predicates.Length <= instrs.Count; i++)
            {
                if (predicates.Select((p, k) => p(instrs[i + k])).All(b => b))
                {
                    Index = moveType == MoveType.After ? i + predicates.Length : i;
                    return true;
                }
            }
            return false;
        }

        public ILCursor GotoNext(params Func<Instruction, bool>[] predicates) => GotoNext(MoveType.Before, predicates);

        public ILCursor GotoNext(MoveType moveType, params Func<Instruction, bool>[] predicates)
        {
            if (!TryGotoNext(moveType, predicates))
                throw new KeyNotFoundException("No matching instructions found");
            return this;
        }

        public ILLabel DefineLabel() => new ILLabel();

        public void MarkLabel(ILLabel label) => label.Target = Index < context.Instrs.Count ? context.Instrs[Index] : null;

        public ILCursor Emit(OpCode opcode) => Insert(Instruction.Create(opcode));

        /// <summary>
        /// Operands other than byte, int or label become a bare Nop that drops the opcode too,
        /// whereas MonoMod emits the opcode with any operand.
        /// </summary>
        public ILCursor Emit(OpCode opcode, object operand) => Insert(operand switch
        {
            byte b => Instruction.Create(opcode, b),
            int n => Instruction.Create(opcode, n),
            ILLabel label => Instruction.Create(opcode, label.Target ?? Instruction.Create(OpCodes.Nop)),
            _ => Instruction.Create(OpCodes.Nop)
        });

        /// <summary>
        /// The delegate is ignored and a Nop is inserted, where MonoMod emits a call that runs the
        /// delegate.
        /// </summary>
        public ILCursor EmitDelegate<T>(T cb) where T : Delegate => Insert(Instruction.Create(OpCodes.Nop));

        private ILCursor Insert(Instruction instruction)
        {
            context.Instrs.Insert(Index++, instruction);
            return this;
        }
    }

    public static class ILPatternMatchingExt
    {
        public static bool Match(this Instruction instr, OpCode opcode) => instr.OpCode == opcode;

        /// <summary>
        /// Only plain ldarg matches; MonoMod also accepts ldarg.s and ldarg.0 to ldarg.3.
        /// </summary>
        public static bool MatchLdarg(this Instruction instr, int value) => instr.OpCode.Code == Code.Ldarg && (int)instr.Operand == value;

        public static bool MatchLdloc(this Instruction instr, int value) => instr.OpCode.Code == Code.Ldloc && (int)instr.Operand == value;

        public static bool MatchStloc(this Instruction instr, int value) => instr.OpCode.Code == Code.Stloc && (int)instr.Operand == value;

        /// <summary>
        /// Only plain ldc.i4 matches; MonoMod also accepts ldc.i4.s and the short constant forms.
        /// </summary>
        public static bool MatchLdcI4(this Instruction instr, int value) => instr.OpCode.Code == Code.Ldc_I4 && (int)instr.Operand == value;

        public static bool MatchAdd(this Instruction instr) => instr.OpCode.Code == Code.Add;

        public static bool MatchCall(this Instruction instr, out MethodReference value)
        {
            value = instr.Operand as MethodReference;
            return instr.OpCode.Code == Code.Call && value != null;
        }

        public static bool MatchCall<T>(this Instruction instr, string name) => instr.OpCode.Code == Code.Call && IsMember<T>(instr, name);

        public static bool MatchCallOrCallvirt<T>(this Instruction instr, string name) => (instr.OpCode.Code == Code.Call || instr.OpCode.Code == Code.Callvirt) && IsMember<T>(instr, name);

        public static bool MatchNewobj<T>(this Instruction instr) => instr.OpCode.Code == Code.Newobj && instr.Operand is MethodReference m && m.DeclaringType.Name == typeof(T).Name;

        public static bool MatchLdfld<T>(this Instruction instr, string name) => instr.OpCode.Code == Code.Ldfld && IsMember<T>(instr, name);

        public static bool MatchStfld<T>(this Instruction instr, string name) => instr.OpCode.Code == Code.Stfld && IsMember<T>(instr, name);

        public static bool MatchLdsfld<T>(this Instruction instr, string name) => instr.OpCode.Code == Code.Ldsfld && IsMember<T>(instr, name);

        public static bool MatchLdelema<T>(this Instruction instr) => instr.OpCode.Code == Code.Ldelema && instr.Operand is TypeReference t && t.Name == typeof(T).Name;

        private static bool IsMember<T>(Instruction instr, string name) => instr.Operand is MemberReference m && m.Name == name && m.DeclaringType.Name == typeof(T).Name;
    }
}

namespace MonoMod.RuntimeDetour
{
    public class ILHook
    {
        /// <summary>
        /// The manipulator is only recorded, never run, unlike MonoMod's ILHook, which applies it
        /// to the method's IL.
        /// </summary>
        public ILHook(MethodBase from, MonoMod.Cil.ILContext.Manipulator manipulator)
        {
            MonoMod.Cil.ILContext.Record(from.DeclaringType.Name + "." + from.Name, manipulator);
        }
    }
}
