/*
 * Shows one of two wall models according to the furniture's facing: object1 for the ±Z directions
 * and object2 for the ±X directions. Both are hidden first, so any other direction value leaves
 * neither visible. The choice is refreshed at init and after each move.
 */
using UnityEngine;

namespace ProjectSchoolNs.WorldNs
{
    public class FurnitureWall : FurnitureBehaviour
    {
        public GameObject object1;
        public GameObject object2;

        protected override void OnInit()
        {
            base.OnInit();
            RefreshDisplay();
        }

        public override void OnFurnitureAfterMove()
        {
            base.OnFurnitureAfterMove();
            RefreshDisplay();
        }

        void RefreshDisplay()
        {
            object1.SetActive(false);
            object2.SetActive(false);
            switch (CurrentFurniture.dir)
            {
                case Zennerix.FourDirAxis.PositiveZ:
                    object1.SetActive(true);
                    break;
                case Zennerix.FourDirAxis.PositiveX:
                    object2.SetActive(true);
                    break;
                case Zennerix.FourDirAxis.NegativeZ:
                    object1.SetActive(true);
                    break;
                case Zennerix.FourDirAxis.NegativeX:
                    object2.SetActive(true);
                    break;
            }
        }
    }
}
