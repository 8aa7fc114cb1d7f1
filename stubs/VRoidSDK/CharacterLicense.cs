// Stand-in for the VRoid SDK's licence record of a VRoid Hub model (VRoidSDK).
namespace VRoidSDK
{
    public class CharacterLicense
    {
    }
}
