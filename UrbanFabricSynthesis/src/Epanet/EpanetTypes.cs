namespace Epanet
{
    /// <summary>
    /// Members after the explicit 0 number on from it: HiLevel=1, Timer=2, TimeOfDay=3. Renumbering
    /// changes the integer codes these enums carry.
    /// </summary>
    public enum ControlType
    {
        LowLevel = 0,
        HiLevel,
        Timer, /* Control based on simulation time */
        TimeOfDay /* Control based on time of day */
    }

    public enum CountType
    {
        /// <summary>
        /// Implicit numbering continues from 0: Tank=1, Link=2, Pattern=3, Curve=4, Control=5.
        /// </summary>
        Node = 0, /* Number of nodes (junctions + tanks + reservoirs) */
        Tank, /* Number of tanks + reservoirs */
        Link, /* Number of links (pipes + pumps + valves) */
        Pattern, /* Number of time patterns */
        Curve, /* Number of data curves */
        Control,  /* Number of simple controls */
    }

    public enum LinkStatus {
        Closed = 0, /* Link is closed (no flow) */
        Open = 1, /* Link is open */
    }

    public enum MiscOption
    {
        MaxTrials = 0, /* Maximum hydraulic trials */
        Accuracy = 1, /* Total normalized flow change for hydraulic convergence */
        Tolerance = 2, /* Water quality tolerance */
        EmitExpon = 3, /* Exponent in emitter discharge formula */
        DemandMult = 4 /* Global demand multiplier */
    }
    public enum MixType
    {
        Mix1 = 0, /* Complete mix model */
        Mix2, /* 2-compartment model */
        Fifo, /* First in, first out model */
        Lifo /* Last in, first out model */
    }

    public enum NodeType {
        Junction = 0, /* Junction node */
        Reservoir, /* Reservoir node */
        Tank /* Tank node */
    }

    public enum QualType {
        None = 0, /* No quality analysis */
        Chem = 1, /* Chemical fate & transport */
        Age = 2, /* Water age analysis */
        Trace = 3 /* Source tracing analysis */
    }

    /// <summary>
    /// InitFlow is decimal 10 (binary 1010), so it shares no bit with SaveToFile. Combining the two
    /// gives 11.
    /// </summary>
    [System.Flags]
    public enum SaveOptions
    {
        None = 0, /* Don't save hydraulics or water quality to file */
        SaveToFile = 1, /* Save hydraulics or quality to file */
        /// <summary>
        /// HasFlag(SaveToFile) is false for InitFlow alone.
        /// </summary>
        InitFlow = 10 /* Re-use previously saved hydraulics */
    }

    public enum SourceType
    {
        Concen = 0, /* Inflow concentration (mass/L) */
        Mass, /* Mass inflow booster (mass/min */
        SetPoint, /* Concentration set point booster */
        FlowPaced /* Concentration flow-paced booster */

    }

    public enum StatusLevel
    {
        None = 0, /* No status messages */
        Normal = 1, /* Normal level of detail */
        Full = 2 /* Full level of detail */
    }

    public enum TstatType
    {
        None = 0, /* No tank statistics */
        Average = 1, /* Compute average water quality stats. */
        Minimum = 2, /* Compute minimum water quality stats. */
        Maximum = 3, /* Compute maximum water quality stats. */
        Range = 4 /* Compute maximum - minimum stats. */
    }

}
