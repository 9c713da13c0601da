/*
 * Holds display strings shared through static fields. TurnStepString gives the three choices for
 * where control goes after a step. TechTypeString names each test technique in a fixed order,
 * starting with "Sequence files" and then the CC/CC and CC/CV tests. Both are plain static arrays,
 * so they are used without an instance, and an entry is found by its position.
 */
using System;

namespace LantaDor.Sequence
{
  public class SeqComm
  {
    /// <summary>
    /// Does nothing, since all members are static and need no instance state.
    /// </summary>
    public SeqComm()
    {
    }

    /// <summary>
    /// The index is the choice: 0 is "Next Step", 1 is "This Step" and 2 is "End". Reordering these
    /// changes which choice a stored index selects.
    /// </summary>
    public static string[] TurnStepString = { "Next Step", "This Step", "End" };

    /// <summary>
    /// When a caller reads a label by position, inserting or removing a name in the middle shifts
    /// every later index. New names are only safe appended at the end.
    /// </summary>
    public static string[] TechTypeString ={
        "Sequence files",
        "CC/CC Test",
        "CC/CV Test",
        "Cyclic voltammetry",
        "Linear sweep voltammetry",
        "Chronoamperometry",
        "Chronopotentiometry",
        "Chronocoulometry",
        "Tafel",
        "Potentiostatic",
        "Potentiodynamic",
        "Polarization resistance",
        "Galvanostatic",
        "Ecorr vs. time",
        "Cyclic polarization",
        "Steadystate CV",
        "PStat IV curve",
        "GStat IV curve",
        "GITT Test",
        "EVS Test",
        "PITT Test",
        "OCP Measurement",
        "Potential sweep",
        "Current sweep",
        "Potentiostatic EIS",
        "Galvanostatic EIS",
        "OCP EIS",
        "Pseudo galvanostatic EIS",
        "Potentiodynamic PEIS",
        "Potentiostatic HFR",
        "Galvanostatic HFR",
        "Potentiodynamic HFR",
        "Multisine PEIS",
        "Multisine GEIS",
        "Discharge Test",
        "Galvanodynamic",
        "Galvanic corrosion",
        "RpEc trend",
        "Reactivation potential",
        "Critical pitting potential",
        "Critical pitting temperature",
        "Normal pulse voltammetry",
        "Differential pulse voltammetry",
        "Differential pulse amperometry",
        "Reverse normal pulse voltammetry",
        "Differential normal pulse voltammetry",
        "Squarewave voltammetry",
        "Sampled DC voltammetry",
        "Galvanodynamic GEIS",
        "Galvanodynamic HFR",
        "Variable scan rate CV",
        "Potentiostatic ECN",
        "Galvanostatic ECN",
        "ZRA mode ECN",
        "P-Ru Measurement",
        "Fast CV",
        "Fast LSV",
        "Fast potential sweep",
        "G-Ru Measurement",
        "Intermittent potentiostatic EIS",
        "Intermittent galvanostatic EIS",
        "Double step potentiostatic",
        "Double step galvanostatic",
        "AC voltammetry"};
  }
}
