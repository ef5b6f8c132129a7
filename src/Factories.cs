using System.Collections.Generic;
using PRITAVIO;
using PRITAVIO.Model;

namespace PRITAVIO
{
    /// <summary>
    /// For combined factory construction of a simple two way operator
    /// </summary>
    public class TwoWayFactory : ICombinerFactory
    {
        /// <summary>
        /// Returns a friendly name
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // This text is what the factory shows wherever it is displayed through ToString, so
            // changing it changes the visible name of this layer kind.
            return "Two-way";
        }

        /// <summary>
        /// Constructs a binary operator from the specific datalayeritem we ask it to
        /// </summary>
        /// <param name="project"></param>
        /// <returns></returns>
        public DataLayerItem Construct(Project project)
        {
            // The layer kind comes only from this enum value, so the four factories differ in
            // nothing but their name and this value.
            return new DataLayerItem(project, DataLayerType.TwoWayLayer);
        }
    }

    /// <summary>
    /// For combined factory construction of a one way reclass operator
    /// </summary>
    public class ReclassFactory : ICombinerFactory
    {
        /// <summary>
        /// Returns a friendly name
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            return "Reclass";
        }

        /// <summary>
        /// Constructs a unary operator from the specific datalayeritem we ask it to
        /// </summary>
        /// <param name="project"></param>
        /// <returns></returns>
        public DataLayerItem Construct(Project project)
        {
            return new DataLayerItem(project, DataLayerType.ReclassLayer);
        }

    }

    /// <summary>
    /// For combined factory construction of a simple multi-way operator
    /// </summary>
    public class MultiWayFactory : ICombinerFactory
    {
        /// <summary>
        /// Returns a friendly name
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            return "Multi-way";
        }

        /// <summary>
        /// Constructs a multi operator from the specific datalayeritem we ask it to
        /// </summary>
        /// <param name="project"></param>
        /// <returns></returns>
        public DataLayerItem Construct(Project project)
        {
            return new DataLayerItem(project, DataLayerType.MultiWayLayer);
        }

    }


    /// <summary>
    /// For combined factory construction of composite layers
    /// </summary>
    public class CompositeFactory : ICombinerFactory
    {
        /// <summary>
        /// Stored by the constructor but never read in this class, so the layer built below does
        /// not depend on which pane was passed.
        /// </summary>
        private VisualPane m_Pane;

        /// <summary>
        /// Constructs the factory
        /// </summary>
        /// <param name="pane"></param>
        public CompositeFactory(VisualPane pane)
        {
            m_Pane = pane;
        }

        /// <summary>
        /// Returns a friendly name
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            return "Composite";
        }

        /// <summary>
        /// Constructs a composite layer from the specific datalayeritem we ask it to
        /// </summary>
        /// <param name="project"></param>
        /// <returns></returns>
        public DataLayerItem Construct(Project project)
        {
            // Each call builds a new, separate layer in the given project; the factory keeps no
            // reference to it.
            return new DataLayerItem(project, DataLayerType.CompositeLayer);
        }
    }

    /// <summary>
    /// So we can pass into one of the drag and drop arguments
    /// </summary>
    public class DragCombinerFactory
    {
        private ICombinerFactory m_Factory;

        /// <summary>
        /// Sets our factory to this one
        /// </summary>
        /// <param name="factory"></param>
        public DragCombinerFactory(ICombinerFactory factory)
        {
            // The wrapped factory is kept as given, a null included, so code that reads Factory on
            // a drop must allow for null.
            m_Factory = factory;
        }

        /// <summary>
        /// Gets the factory for this thing
        /// </summary>
        public ICombinerFactory Factory
        {
            get { return m_Factory; }
        }

    }

    /// <summary>
    /// So that we can sort in alphabetical order for the layer names
    /// </summary>
    public class LayerNameSorter : IComparer<DataLayerItem>
    {
        /// <summary>
        /// Compares items
        /// </summary>
        /// <param name="a"></param>
        /// <param name="b"></param>
        /// <returns></returns>
        public int Compare(DataLayerItem a, DataLayerItem b)
        {
            // Compares captions case-insensitively, so "Slope" and "slope" count as equal and
            // their relative order after a sort is not fixed. A null item throws here because
            // Caption is read before the comparison, while a null Caption sorts before any
            // non-null one.
            return string.Compare(a.Caption, b.Caption, true);
        }

    }
}
