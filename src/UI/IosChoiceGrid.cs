using UnityEngine;
using UnityEngine.UI;

namespace MurderMystery.UI
{
    /// <summary>
    /// Keeps the cells of an atelier choice grid as wide as the row allows and CellHeight tall, so
    /// a fixed-column grid fills the phone's width.
    /// </summary>
    public sealed class IosChoiceGrid : MonoBehaviour
    {
        public float CellHeight { get; set; }

        void LateUpdate()
        {
            var grid = GetComponent<GridLayoutGroup>();
            if (grid == null) return;
            int columns = grid.constraint == GridLayoutGroup.Constraint.FixedColumnCount
                ? Mathf.Max(1, grid.constraintCount) : 1;
            float width = ((RectTransform)transform).rect.width - grid.padding.left - grid.padding.right;
            var size = new Vector2(Mathf.Max(0f, (width - grid.spacing.x * (columns - 1)) / columns), CellHeight);
            if (grid.cellSize != size) grid.cellSize = size;
        }
    }
}
