/*
 * Holds one modifier: its type, a fixed value or a per-level Formula, an optional source building
 * whose level selects the formula value, and an optional target building. Init must be called
 * after construction, because the parameterless constructor leaves the value at -1 and the other
 * fields null. SimulateModificatorSystem multiplies the results of GetValue into its products.
 */
namespace Simulation
{
    public class SimulateModificator
    {
        Utils.Formula _formula;
        double _value = -1;
        Enums.ModificatorTypes _type;
        SimulateBuilding _sourceBuilding;
        SimulateBuilding _targetBuilding;

        public SimulateModificator()
        {
        }

        public void Init(double value, Utils.Formula formula, Enums.ModificatorTypes type, SimulateBuilding sourceBuilding, SimulateBuilding targetBuilding)
        {
            _value = value;
            _formula = formula;
            _type = type;
            _targetBuilding = targetBuilding;
            _sourceBuilding = sourceBuilding;
        }

        public Enums.ModificatorTypes Type
        {
            get { return _type; }
        }

        public SimulateBuilding SourceBuilding
        {
            get { return _sourceBuilding; }
        }

        public SimulateBuilding TargetBuilding
        {
            get
            {
                return _targetBuilding;
            }
        }

        /// <summary>
        /// A formula, when set, takes precedence over the fixed value.
        /// </summary>
        public double GetValue(int level)
        {
            if(_formula == null)
            {
                return _value;
            }
            return _formula.GetDoubleValue(level);
        }

        public double GetValue()
        {
            if(SourceBuilding == null)
            {
                return _value;
            }
            // A source at level 0 contributes 1, which leaves the multiplied product in
            // SimulateModificatorSystem unchanged.
            if(SourceBuilding.Level == 0)
            {
                return 1d;
            }
            return GetValue(SourceBuilding.Level);
        }

        /// <summary>
        /// This method has no level-0 check, so a source at level 0 is evaluated at level 1.
        /// </summary>
        public double GetValueOnNextLevel()
        {
            if (SourceBuilding == null)
            {
                return _value;
            }
            return GetValue(SourceBuilding.Level + 1);
        }
    }
}
