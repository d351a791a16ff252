/*
 * Collects message acknowledgements with no key and no replacement. AddMessageAcknowledgement
 * builds one from its fields and journals it as "@A" before storing it. The Core method, used by
 * the loader, only stores.
 */
using System;
using System.Collections.Generic;
using MobileDatabase.Upload;

namespace MobileDatabase
{
  public partial class MobileUpload
  {
    private List<MessageAck> _MessageAcknowledgements = new List<MessageAck>();

    public List<MessageAck> MessageAcknowledgements { get { return _MessageAcknowledgements; } }

    public void AddMessageAcknowledgement(int MessageNid, int EmpNid, DateTime TimeStamp, bool Read)
    {
      var ack = new MessageAck
      {
        TimeStamp = TimeStamp,
        MessageNid = MessageNid,
        EmpNid = EmpNid,
        Read = Read
      };
      AppendAndBackupMessageAck(ack);
      AddMessageAcknowledgementCore(ack);
    }

    public void AddMessageAcknowledgementCore(MessageAck ack)
    {
      MessageAcknowledgements.Add(ack);
    }
  }
}
