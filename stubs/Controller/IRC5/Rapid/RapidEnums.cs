// Part of the stand-in for the robot controller (a device): in-memory RAPID program model for the pendant screens.
using System;

namespace DRAVEVIO.Robotics.Paint.Controller.IRC5.Rapid
{
    /// <summary>Kind of a parsed program object (see Internal.RapidNode).</summary>
    public enum RobObjectType
    {
        Undefined = 0,
        Module,
        Statement,
        Instruction,
        Argument,
        ArgumentList,
        ArgumentSeperator,
        ParameterSeperator,
        Parameter,
        OptionalArgument,
        OptionalArgumentName,
        OptionalArgumentSeparator,
        RoutineArgument,
        RoutineArgumentSeperator,
        RoutineStatement,
        ProcedureDeclaration,
        Procedure,
        ProcedureCall,
        FunctionStatement,
        Function,
        RobFunction,
        RobFunctionName,
        SystemFunction,
        EntityFunction,
        PartList,
        PartName,
        String,
        RobString,
        Expression,
        Operator,
        RobVariable,
        PersistentVariable,
        Constant,
        Variable,
        JointTarget,
        RobPath,
        RobInstructionOrProcedure,
        End,
        MotionInstruction,
        NonPositionInstruction,
        JumpLabel,
        Comment,
        GoToInstruction,
        Identifier,
        ReturnInstruction,
    }

    /// <summary>Which object Module.GetObject returns, relative to the object at the position.</summary>
    public enum Destination
    {
        /// <summary>The innermost object at the position.</summary>
        Current = 0,
        /// <summary>The innermost statement (or declaration) holding the position.</summary>
        Statement,
        Parent,
        GrandParent,
        NextSibling,
        PreviousSibling,
        /// <summary>The first object of the list the object at the position belongs to.</summary>
        Front,
        /// <summary>The last object of the list the object at the position belongs to.</summary>
        Back,
        /// <summary>The instruction (or procedure call) holding the position.</summary>
        Instruction,
        /// <summary>The data declaration holding the position.</summary>
        Hidden,
        /// <summary>The data reference (or other expression) at the position.</summary>
        Reference,
    }

    /// <summary>Kind of an expression object.</summary>
    public enum RobExpType
    {
        Undefined = 0,
        /// <summary>A text to be typed (placeholder text of a literal of unknown type).</summary>
        String,
        /// <summary>A record value (aggregate), edited as data.</summary>
        Data,
        /// <summary>A numeric or boolean literal.</summary>
        BinaryData,
        /// <summary>A string literal.</summary>
        Literal,
        /// <summary>A compound expression: operator, function call, placeholder.</summary>
        Expression,
        /// <summary>A reference to a data object.</summary>
        Reference_expression,
        /// <summary>A reference to a constant.</summary>
        Constant,
        /// <summary>A literal given with :=, e.g. an optional argument's literal value.</summary>
        Immediate,
    }

    /// <summary>How Module.Insert places its text. Values with two names are one value.</summary>
    public enum RobReplaceMode
    {
        /// <summary>Replaces the object at the position.</summary>
        Replace = 0,
        /// <summary>Inserts before the position (the statement's line).</summary>
        InsertPreviousLine = 1,
        InsBefore = 1,
        ROB_REPLACE_MODE_INSERT_PRE = 1,
        Insert = 1,
        /// <summary>Inserts after the statement at the position.</summary>
        InsertNextLine = 2,
        InsAfter = 2,
        OverWrite = 2,
    }

    /// <summary>What an edit does when it would move or remove the program pointer.</summary>
    public enum RobQueryMode
    {
        /// <summary>Refuse with "query required" (0xC004900B) when the PP would be touched.</summary>
        Ask = 0,
        ROB_QUERY_MODE_DEFAULT = 0,
        Undecided = 0,
        /// <summary>Do it anyway.</summary>
        Forced = 1,
        Force = 1,
        /// <summary>Refuse (0xC004841C) when the PP would be touched.</summary>
        Cancel = 2,
    }

    /// <summary>Kind of ranges returned by Module.GetRapidObjectListExt.</summary>
    public enum ObjectListType
    {
        /// <summary>[0] whole declaration, [1] its name (routine/module) or value (data).</summary>
        SymbolDecl = 0,
        /// <summary>[0] insertion point for a new data declaration, then each data declaration.</summary>
        DataDecl = 1,
        DATA_DECL = 1,
        /// <summary>The statements of a routine.</summary>
        Instructions = 2,
    }

    /// <summary>Kinds of symbols (flags).</summary>
    [Flags]
    public enum SymbolType
    {
        None = 0,
        Constant = 1,
        CONST = 1,
        Variable = 2,
        VAR = 2,
        Program_Variable = 2,
        Persistent = 4,
        PERS = 4,
        Persistant_Variable = 4,
        RAPID_DATA = 7,
        Parameter = 8,
        Param = 8,
        Procedure = 16,
        Function = 32,
        Trap = 64,
        ALL_ROUTINES = 112,
        Module = 128,
        Record = 256,
        Atomic = 512,
    }

    /// <summary>Status of Module.GetText.</summary>
    public enum RobRetrievalStatus
    {
        Successful = 0,
        Range_EntireRanageRetrieved = 1,
        Range_PartialRangeRetrieved = 2,
        SuccessValueToBeTruncated = 3,
        CommunicationError = 4,
    }

    /// <summary>Kind of a module (flags).</summary>
    [Flags]
    public enum ModuleType
    {
        None = 0,
        Programme = 1,
        NormalShared = 2,
        System = 4,
        SystemModule = 4,
        Dynamic = 8,
    }

    /// <summary>Attributes written into a new module's header.</summary>
    [Flags]
    public enum ModuleAttributes
    {
        None = 0,
        SysModule = 1,
        NoView = 2,
        NoStepIn = 4,
        ViewOnly = 8,
        ReadOnly = 16,
    }

    /// <summary>How Task.LoadModule treats a module of the same name.</summary>
    public enum LoadMode
    {
        Add = 0,
        Replace = 1,
    }

    /// <summary>Return codes.</summary>
    public enum RsiErrCodes : uint
    {
        E_OK = 0x00048000,
    }
}
