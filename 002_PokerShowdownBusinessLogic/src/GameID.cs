using System.Linq;

namespace PokerShowdown_BusinessLogic
{
    //In Bovada.ag the a 'hand_id' can only be a maximum of 4 bytes/digits
    //eg 9425
    //In Ignition the 'hand_id' can be much larger
    //eg bvrtz-407772888, 7nlla-40829896, czx10-402931332
    //The first part (eg bvrtz) appears to be a site id???. This first part is consistent across all hands for the same site. I say likely site code but it could also represent a user id, but I doubt it. Let's go with site code.
    //The second part appears to be the id.
    //The third part is not available in hand history ("hand number" is not the part we require).
    //Unlikely that we will require to so much functionality to calculate correct hand_id number for Ignition so
    //We will instead assign a number from 1,2,3 to 'site_id' and in this class we store the second part of the hand_id as
    //hand_id and the first part (the code) we store in site_id/.

    public class GameID //needed for single game selection in gui
    {
        public int hand_id;
        public short game_type;
        public short site_id;
        public string  import_date_string;
    }
}
