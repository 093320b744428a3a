/*
 * Holds one hanging-protocol criterion as a left value, an operator and a right value, stored as
 * plain strings and an enum with no evaluation here, plus the change state inherited from
 * BusinessObjectBase.
 */
using System.Xml.Serialization;
using BeldeLor.VisualizationServices.Model;

namespace BeldeLor.VisualizationServices.Model.HangingProtocols
{
	public enum HPCriterionOperatorEnum
	{
			Equal = 0, 
			NotEqual = 1,
			Contains = 2,
			DoesNotContain = 3,
			Keyword = 4,
			Less = 5,
			Greater = 6,
			LessOrEqual = 7,
			GreaterOrEqual = 8,
	};

	public class Criterion : BusinessObjectBase
	{
		private string _lValue;
		private string _rValue;
		private HPCriterionOperatorEnum _operator;

		/// <summary>
		/// Starts with empty strings and the Equal operator, so a newly built criterion has no null
		/// values.
		/// </summary>
		public Criterion()
		{
			_lValue = string.Empty;
			_rValue = string.Empty;
			_operator = HPCriterionOperatorEnum.Equal;
		}
		
		public Criterion(string lVal, string rVal, HPCriterionOperatorEnum op)
		{
			_lValue = lVal;
			_rValue = rVal;
			_operator = op;
		}

		public string LValue
		{
			get { return _lValue; }
			set { _lValue = value; }
		}

		public string RValue
		{
			get { return _rValue; }
			set { _rValue = value; }
		}

		public HPCriterionOperatorEnum Operator
		{
			get { return _operator; }
			set { _operator = value; }
		}
	}
}
