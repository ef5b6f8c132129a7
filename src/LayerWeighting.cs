/*
 * Holds a data layer with a weight and a flag for using raw values. All three are fixed in the
 * constructor and exposed read-only.
 */
using System.Windows.Forms;

namespace PRITAVIO
{
    public class LayerWeighting
    {
        private DataLayerItem m_Layer;
        private float m_Weight;
        private bool m_UseRaw;

        public LayerWeighting(DataLayerItem layer, float weight, bool useRaw)
        {
            m_Layer = layer;
            m_Weight = weight;
            m_UseRaw = useRaw;
        }

        public DataLayerItem Layer
        {
            get
            {
                return m_Layer;
            }
        }
        public float Weight
        {
            get
            {
                return m_Weight;
            }
        }
        public bool UseRaw
        {
            get
            {
                return m_UseRaw;
            }
        }
    }
}
