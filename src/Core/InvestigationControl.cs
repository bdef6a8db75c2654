/*
 * Holds a kind, index, label and owner reference on a scene object, with no behaviour.
 */
using UnityEngine;

namespace MurderMystery.Core
{
    public sealed class InvestigationControl : MonoBehaviour
    {
        public InvestigationControlKind Kind;
        public int Index;
        public string Label;
        public InvestigationMechanism Owner;
    }
}
