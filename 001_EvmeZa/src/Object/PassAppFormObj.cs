/*
 * A filled-in application form as it is sent with a purchase: the company section and one section
 * per pass holder, each a list of field ids and values. _index numbers the holders from 1; the
 * names go over the wire as written.
 */
using System.Collections.Generic;

namespace EvmeZa.Object
{
    public class PassAppFormObj
    {
        public List<PassAppFormDataObj> companySection { get; set; }
        public List<PassAppFormDataObj> holderSection { get; set; }
    }

    public class PassAppFormDataObj
    {
        public List<PassAppFormDataFieldObj> fields { get; set; } = new List<PassAppFormDataFieldObj>();
        public int _index { get; set; }
    }

    public class PassAppFormDataFieldObj
    {
        public int fieldId { get; set; }
        public string value { get; set; }
    }
}
