/*
 * Holds the result of a custom action as two instance snapshots, a working instance and a saved
 * one, and picks which to expose. Both getters first stamp the result's own CoId onto any held
 * instance that lacks one, then choose, so reading either property can change the held instances.
 */
using System.Runtime.Serialization;
using Zenralix.Interfaces.Components.Custom.Instances.Models.Beans;

namespace Zenralix.Implementations.Components.Custom.Instances.Standard.Models.Beans
{
    [DataContract]
    public class CustomActionResultStandard : CustomActionResult
    {
        [DataMember(Name = "instance")]
        private CustomInstanceStandard _instance;

        [DataMember(Name = "saved_instance")]
        private CustomInstanceStandard _savedInstance;


        public override CustomInstance Instance
        {
            get
            {
                // Stamping before the match lets an instance without a CoId still match: with
                // result CoId 5, working instance (CoId 0, CiId 12) and saved (CoId 5, CiId 12),
                // the working one gets 5 and the saved one is returned.
                UpdateCoId(_savedInstance);
                UpdateCoId(_instance);

                return IsSaveAndTargetSame ? _savedInstance : _instance;
            }
            // A value that is not a CustomInstanceStandard is stored as null.
            set => _instance = value as CustomInstanceStandard;
        }

        public override CustomInstance SavedInstance
        {
            get
            {
                UpdateCoId(_savedInstance);
                UpdateCoId(_instance);

                // Falls back to the working instance when nothing has been saved.
                return _savedInstance ?? _instance;
            }
            set => _savedInstance = value as CustomInstanceStandard;
        }


        private void UpdateCoId(CustomInstanceStandard instance)
        {
            // Skips a missing instance, one that already has a positive CoId, and the case where
            // the result itself has no CoId of 1 or more.
            if (instance == null || instance.CoId > 0 || CoId < 1)
                return;

            instance.CoId = CoId;
        }


        private bool IsSaveAndTargetSame => _instance != null
            && _savedInstance != null
            && _instance.CoId == _savedInstance.CoId
            && _instance.CiId == _savedInstance.CiId;
    }
}
