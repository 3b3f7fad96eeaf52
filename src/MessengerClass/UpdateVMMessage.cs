/*
 * Wraps either one object or a list of objects as the payload of a view-model update message.
 */
using System.Collections.Generic;

namespace SydeLix.MultiFamily.MessengerClass
{
    public class UpdateVMMessage
    {
        public IList<object> Datas { get; private set; } = new List<object>();

        /// <summary>
        /// The single-object form sets Data and also puts that object into Datas as its only item.
        /// </summary>
        public UpdateVMMessage(object data)
        {
            Data = data;
            Datas.Add(data);
        }

        /// <summary>
        /// Here Data stays null, and Datas refers to the caller's own list instead of the default
        /// empty one.
        /// </summary>
        public UpdateVMMessage(IList<object> data)
        {
            Datas = data;
        }

        public object Data { get; private set; }
    }
}
