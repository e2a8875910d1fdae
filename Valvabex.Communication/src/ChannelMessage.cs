using System;
using Valvabex.Generics;
using Valvabex.Generics.Attributes;

namespace Valvabex.Communication
{
  /// <summary>
  /// ChannelMessage is a specialized message sent through a communication Channel.
  /// This class adds the appropriate timing and sequencing information to the 
  /// existing command/query.
  /// </summary>
  public abstract class ChannelMessage : TimeStampedMessage
  {    
    #region Members

    /// <summary>
    /// Transaction identifier for this message
    /// </summary>
    private UInt32  m_TranscationID;

    /// <summary>
    /// The channel object that Owns this message.
    /// </summary>
    private Channel m_Owner = null;
    
    #endregion

    #region Constructors
    
    protected ChannelMessage(string Message)
        : base(Message)
    {
    }

    /// <summary>
    /// The transaction ID is copied from the channel that produced the response, so a reply
    /// continues the same numbering instead of starting a new one.
    /// </summary>
    protected ChannelMessage(Response Response, string Message)
        : base(Message)
    {
      //NOTE: TransactionID is seemingly propagated across messages within a session so there 
      //is no need to update it.
      TransactionID = Response.Owner.TransactionID;
      Owner = Response.Owner;
    }

    /// <summary>
    /// Copy constructor; Other must have an owner, otherwise NotNull throws before any state is
    /// copied.
    /// </summary>
    protected ChannelMessage(ChannelMessage Other)
      : base(Other.Message)
    {
      // Ensure reference Other is not null, and 
      // extract reference to Other.Owner (the prior Channel)
      Validations.NotNull(Other, "Other");
      // The owner is checked before the transaction ID is copied, so a message without a channel
      // is never half built.
      Owner = Validations.NotNull(Other.Owner, "Other.Owner");
      
      TransactionID = Other.TransactionID;
    }

    #endregion

    #region Public Members

    /// <summary>
    /// Channel that owns this message
    /// </summary>
    public Channel Owner
    {
      get { return m_Owner; }

      internal set { m_Owner = value; }
    }

    /// <summary>
    /// Unique idenitfier of this transaction
    /// </summary>
    /// <remarks>The TransactionID increments with each transaction and shouldn't 
    /// exceed the range of 0 to 9899.
    /// </remarks>
    public UInt32 TransactionID
    {
      get { return m_TranscationID; }

      internal set { m_TranscationID = value; }
    }

    /// <summary>
    /// Converts to a string.
    /// </summary>
    /// <returns>Converts this instance to an ASCII string</returns>
    public override string ToString()
    {
      // Appends the transaction ID to the base text, for example "... ID=42".
      return string.Format("{0} ID={1}", base.ToString(), TransactionID);
    }

    #endregion
  }
}
