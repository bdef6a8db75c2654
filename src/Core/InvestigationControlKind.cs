namespace MurderMystery.Core
{
    /// <summary>Kinds of world affordance in an investigation.</summary>
    public enum InvestigationControlKind
    {
        /// <summary>
        /// Order fixes each member's underlying integer; reordering changes stored or serialized
        /// values.
        /// </summary>
        Ring,
        Fragment,
        Strip,
        Discovery
    }
}
