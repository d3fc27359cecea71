/*
 * Filters a collection of TClass by testing each item's named member against criteria through
 * Reflection<TClass>.IsAttributeSatisfying, chaining the criteria with And or Or operands.
 * Matching items are added to a new output collection on every call, so earlier calls leave no
 * matches behind.
 */
using System;
using System.Collections.Generic;

namespace sessioninterfaces.Filter
{
	public sealed class ReflectiveFilter<TClass, TCollection> where TCollection : ICollection<TClass>, new()
	{
		#region Fields
		private Expressions expressions;
		private TCollection output;
		#endregion Fields
		///<summary>Default constructor initializes the collection of filters and creates an instance of the default constructor.</summary>
		///<exception cref="System.MemberAccessException">When the default constructor can't be created from an inaccessible type.</exception>
		public ReflectiveFilter()
		{
			expressions = new Expressions();
			try
			{
				// Building TCollection can throw MemberAccessException, which is rethrown with a
				// message naming the cause.
				output = new TCollection();
			}
			catch (System.MemberAccessException)
			{
				throw new System.MemberAccessException("The clause used to create an instance of the type parameterized by T has inaccessible members.");
			}
		}
		#region Methods
		///<summary>Add a filter criteria.</summary>
		public void AddFilter(string property, IComparable obj, FilterClause fc, FilterOperand fo)
		{
			Expression expression = new Expression(property, obj, fc);
			expressions.Add(expression, fo);
		}
		///<summary>Add a filter criteria and use the default logical AND operand.</summary>
		public void AddFilter(string property, IComparable obj, FilterClause fc)
		{
			Expression expression = new Expression(property, obj, fc);
			expressions.Add(expression);
		}
		///<summary>Filter the collection removing items that do not meet the set of filter criteria.
		///If there are no filter criteria set, the given collection is returned.</summary>
		///<exception cref="System.NullReferenceException">If a filter criterion names a missing member or compares with an incompatible object.</exception>
		public TCollection Filter(TCollection collection)
		{
			// With no criteria the input instance itself is returned, not a copy.
			if (this.expressions.Count() == 0)
			{
				return collection;
			}
			output = new TCollection();
			Func<TCollection> filter_operation = () =>
			{
				try
				{
					foreach (TClass item in collection)
					{
						//there is no correlation of filter to item
						bool satisfying = false;
						// Running And result. An Or criterion that fails does not update it: A(Or)
						// false then B(And) true gives true && true, so the item passes.
						bool prevSatisfying = true;

						//iterate through the filter criteria
						foreach (KeyValuePair<Expression, FilterOperand> pair in expressions)
						{
							//calculate the equality
							satisfying = Reflection<TClass>.IsAttributeSatisfying(item, pair.Key);

							//if there is no more logical correlations and the item has met all the criteria...add
							if (satisfying && (pair.Value == FilterOperand.Or))
							{
								// A met Or criterion accepts the item at once and skips the rest:
								// A(Or) true passes whatever follows.
								break;
							}
							if ((pair.Value == FilterOperand.And))
							{
								// Folds the chain: A(And) false then B(And) true gives true &&
								// false, so the item is rejected.
								satisfying = satisfying && prevSatisfying;
								prevSatisfying = satisfying;
							}
						}
						// The decision is the value left by the last criterion evaluated.
						if (satisfying)
						{
							//only add items which meet the criteria
							output.Add(item);
						}
					}
					return output;
				}
				catch (NullReferenceException)
				{
					// Only NullReferenceException is rewrapped; other exceptions from the
					// reflection pass through unchanged.
					throw new NullReferenceException("One or more filter criteria are invalid because; member is not found or the comparing object is of a incompatible type.");
				}
			};

			return filter_operation();
		}
		#endregion Methods
	}
}
