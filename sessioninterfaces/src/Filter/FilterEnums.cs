namespace sessioninterfaces.Filter
{	
	/// <summary>
	/// filter objects join operands.
	/// </summary>
	public enum FilterOperand
	{
		/// <summary>
		/// And
		/// </summary>
		And = 0,
		
		/// <summary>
		/// Or
		/// </summary>
		Or = 1
	};

	/// <summary>
	/// Compare operation.
	/// </summary>
	public enum FilterClause
	{
		/// <summary>
		/// Equils.
		/// </summary>
		Equals = 0,

		/// <summary>
		/// Not equils
		/// </summary>
		IsNotEqualTo = 1,
		
		/// <summary>
		/// Less.
		/// </summary>
		Less = 2,

		/// <summary>
		/// Greater.
		/// </summary>
		Greater = 3
	}
}
