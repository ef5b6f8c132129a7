namespace PRITAVIO
{
	/// <summary>
	/// The kinds of layer. The primary, disk-backed continuous layer goes by several names, all 0;
	/// the number is handed to the engine through LayerSetType.
	/// </summary>
	public enum DataLayerType
	{
		DiskData = 0,
		DiskContinuousData = 0,
		DiskNumericalData = 0,
		ContinuousData = 0,
		PrimaryLayer = 0,
		DiskClassifiedData = 1,
		DiskCategoricalData = 2,
		DiskNumericalCategorical = 3,
		CompositeLayer = 4,
		TwoWayLayer = 5,
		ReclassLayer = 6,
		ReclassNumericalLayer = 7,
		MultiWayLayer = 8,
		OverlayRange = 9,
		UserLayer = 10,
		Unknown = 11
	}

	/// <summary>
	/// How the classify splits of a continuous layer are placed; the even spacing goes by several names.
	/// </summary>
	public enum DistributionMode
	{
		EvenInterval = 0,
		Even = 0,
		EvenSpacing = 0,
		Linear = 0,
		EqualArea = 1,
		Log = 2,
		StandardDeviation = 3,
		NaturalBreaks = 4,
		Custom = 5
	}

	/// <summary>
	/// How a composite layer weights its inputs; the weighted sum of the manual weights goes by several names.
	/// </summary>
	public enum CompositeMethod
	{
		Standard = 0,
		Average = 0,
		Manual = 0,
		WeightedSum = 0,
		AHP = 1,
		ExpertChoice = 1,
		Function = 2
	}

	public enum CropMode
	{
		None,
		TruncateData,
		DiscardData
	}

	public enum NoDataTreatment
	{
		Ignore9999,
		IgnoreNoData
	}

	/// <summary>
	/// Values of DataLayerItem.MultiWayFunction beyond mask (0), continuous (1) and composite (2).
	/// </summary>
	public static class MultiWayFunctionEnum
	{
		public const int SelectRandom = 3;
	}
}

namespace PRITAVIO.Evaluate
{
	/// <summary>
	/// The order matches the composite editor's function list.
	/// </summary>
	public enum CompositeFunction
	{
		Addition,
		Multiplication,
		Minimum,
		Maximum
	}
}
