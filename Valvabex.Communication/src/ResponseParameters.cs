using System;
using System.Collections.Generic;
using Valvabex.Generics;

namespace Valvabex.Communication
{
  public class ResponseParameters
    : Dictionary<string, List<string>>
  {
    public ResponseParameters()
      : base()
    { }
  }

  /// <summary>
  /// Container abstraction used for registering/supporting named parmaeters of any type as a string.
  /// </summary>
  public abstract class ResponseParameterContainer
    : Response
  {
    /// <summary>
    /// Inherritted classes use this routine to parser out their ASCII requests or responses.
    /// </summary>
    protected abstract void ParseObject();

    /// <summary>
    /// Parse a parameter string into a container of parameter information.
    /// </summary>
    /// <param name="Parameters">String Parameters that is the posible result of RequestResult construction</param>
    protected void ParseParameters(string Parameters)
    {
      // The map is cleared first so a reparse never merges with earlier results.
      m_Parameters.Clear();

      if (string.IsNullOrEmpty(Parameters))
        //Parent constructor throws exception if either of the 2 results are invalid. So this
        //is probably a commanded request, catch this in another class or code location.
        return;

      // Input is split as "a/1;b/2"; a repeated name collects every value in order, for example
      // "a/1;a/3" gives a: [1, 3].
      foreach(String parameter in Parameters.Split(ParameterDelimiters))
      {
        //Not sure why you'd pass back into a parser an empty string
        //but keep this check incase  that happens miraculously.
        if (string.IsNullOrEmpty(parameter))
          continue;

        String[] nv = parameter.Split(NameValueDelimiters);

        //Do not allow blanks or leading/trailing empty spaces.
        if (null == nv
            || 0 == nv.Length
            || 2 < nv.Length)
          throw new ArgumentException(string.Format("Invalid parameter structure for ('{0}')",nv[0]),nv[0]);

        if (false == m_Parameters.ContainsKey(nv[0]))
          m_Parameters.Add(nv[0], new List<string>());

        m_Parameters[nv[0]].Add(nv[1]);
      }
    }

    protected virtual char[] ParameterDelimiters
    {
        get { return new char[]{ ';' }; }
    }
    
    protected virtual char[] NameValueDelimiters
    {
        get { return new char[]{ '/' }; }
    }


    protected ResponseParameters m_Parameters = new ResponseParameters();

    public ResponseParameterContainer(Response ToParse)
        : base(ToParse)
    {
      // ParseObject is virtual and is called from this base constructor, so derived fields are not
      // yet initialized when it runs.
      ParseObject();
    }

    //Public access
    public ResponseParameters Parameters
    {
      get { return m_Parameters; }
    }
  }
}
