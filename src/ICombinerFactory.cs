/*
 * Lets a combiner be built for a given project and returned as a new DataLayerItem.
 */
using PRITAVIO.Model;

namespace PRITAVIO
{
	public interface ICombinerFactory
	{
		DataLayerItem Construct(Project project);
	}
}
