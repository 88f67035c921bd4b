using UnityEngine;

namespace I2.Loc
{
    /// <summary>
    /// Provides values for the named placeholders in translated strings.
    /// </summary>
    public interface ILocalizationParamsManager
    {
		string	GetParameterValue( string Param );  // This is the manager's implementation of the string's params (ex: 'Hello {Name}')
													// Name is the param, and we need to return it's value
    }
}
