/*
 * Describes a selectable job: a tracked description, a tracked NeedsS2P flag, and a factory
 * delegate that builds the IJob only when invoked.
 */
namespace Hermes
{
    using ChahoFW;
    using System;


    public class JobInfo : NotifyPropertyChangedObject
    {

        [ChahoProperty]
        public string Description 
        {
            get { return GetPropertyValue<string>(); }
            set { SetPropertyValue(value); }
        }

        [ChahoProperty]
        public bool NeedsS2P
        {
            get { return GetPropertyValue<bool>(); }
            set { SetPropertyValue(value); }
        }

        public Func<IJob> CreateJobFunction { get; set; }

    }
       

}
