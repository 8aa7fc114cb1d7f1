// Stand-in for the VRoid SDK's models of VRoid Hub (VRoidSDK): a model, its character, its licence and an API error.
namespace VRoidSDK
{
    public struct CharacterLicense
    {
        public string characterization_allowed_user;
        public string violent_expression;
        public string sexual_expression;
        public string corporate_commercial_use;
        public string personal_commercial_use;
        public string modification;
        public string redistribution;
        public string credit;
    }

    public class Character
    {
        public string name;
    }

    public class CharacterModel
    {
        public string id;
        public string name;
        public Character character;
        public CharacterLicense license;
    }

    public class ApiErrorFormat
    {
        public string code;
        public string message;
    }
}
