/*
 * Pairs a data layer with a minimum and a maximum integer. The layer is fixed when the item is
 * created, while both bounds can be changed afterwards.
 */
using System.Windows.Forms;

namespace PRITAVIO
{
    public class MultiMapItem
    {
        private DataLayerItem m_Layer;
        private int m_MinValue;
        private int m_MaxValue;


        public MultiMapItem(DataLayerItem layer, int minValue, int maxValue)
        {
            m_Layer = layer;
            m_MinValue = minValue;
            m_MaxValue = maxValue;
        }

        public DataLayerItem Layer
        {
            get
            {
                return m_Layer;
            }
        }
        public int MinValue
        {
            get
            {
                return m_MinValue;
            }
            set
            {
                m_MinValue = value;
            }
        }
        public int MaxValue
        {
            get
            {
                return m_MaxValue;
            }
            set
            {
                m_MaxValue = value;
            }
        }

    }
}
