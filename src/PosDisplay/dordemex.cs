/*
 * Provides two private static helpers for the BIDI class. ReverseString returns a new string with
 * its UTF-16 units in the opposite order. MirrorCodePoint swaps a numeric character code for its
 * partner from a fixed table of paired codes and passes every other value through unchanged.
 * Neither method calls the other or reads or writes a field, so they share no state, need no
 * particular call order, and each result depends only on the argument.
 */
using System;
using System.Windows.Forms;
using System.Linq;

namespace IXVEVO { internal partial class BIDI
		    	  {
		   		   /// <summary>
		   		   /// Returns a new string rather than editing str, because .NET strings are
		   		   /// immutable, so the caller's argument is left as it was. A null str throws
		   		   /// NullReferenceException at the ToCharArray call, since nothing checks for null
		   		   /// first. An empty string gives back an empty string. For example, "abc" becomes
		   		   /// "cba".
		   		   /// </summary>
		   		   private static string ReverseString(String str)
		   		   {
		   		   	// ToCharArray copies the units into a fresh array, so the in-place reversal on
		   		   	// the next line cannot touch the caller's string.
		   		   	char[] b = str.ToCharArray();
		   		   	// Array.Reverse swaps the array end to end in place, one UTF-16 unit at a
		   		   	// time. A character stored as a surrogate pair therefore comes out with its
		   		   	// two halves in swapped order, and a combining mark ends up before the letter
		   		   	// it followed. For example, units 97, 98, 99 become 99, 98, 97.
		   		   	Array.Reverse(b);
		   		   	// The String(char[]) constructor builds the result from the reversed array, so
		   		   	// the result's length always equals the input's length.
		   		   	return new String(b);
		   		   }
		   		    
		   		   /// <summary>
		   		   /// Maps one character code to its mirrored partner through a switch used as a
		   		   /// lookup table. Each listed code has exactly one partner, and that partner maps
		   		   /// back, so applying the method twice restores the starting value: 40 gives 41,
		   		   /// and 41 gives 40 again. Any code not listed comes back unchanged, including 0,
		   		   /// negative numbers and values above the highest listed code, 65379. Because the
		   		   /// parameter is an int, a char passed in widens without loss.
		   		   /// </summary>
		   		   private static int MirrorCodePoint(int InputData)
		   		   {
		   		   	
		   		   	// The switch overwrites InputData only in a matching case; otherwise control
		   		   	// leaves with InputData untouched. There is no default branch, so no input
		   		   	// raises an error. C# rejects duplicate case labels at compile time, which
		   		   	// keeps each code mapped at most once. When adding a pair, add both
		   		   	// directions, or the twice-applied round trip stops holding for that pair.
		   		   	switch (InputData)
		   		   		{
		   		   		// The first three pairs are 40/41, 60/62 and 91/93, all below 128. The two
		   		   		// members are not always adjacent: 60 and 62 are two apart. So the table
		   		   		// cannot be replaced by adding or subtracting one.
		   		   		case 40:
		   		   			InputData = 41;
		   		   			break;
		   		   		case 41:
		   		   			InputData = 40;
		   		   			break;
		   		   		case 60:
		   		   			InputData = 62;
		   		   			break;
		   		   		case 62:
		   		   			InputData = 60;
		   		   			break;
		   		   		case 91:
		   		   			InputData = 93;
		   		   			break;
		   		   		case 93:
		   		   			InputData = 91;
		   		   			break;
		   		   		// 139 and 155 form a pair sixteen apart. The next pair, 171 and 187, is
		   		   		// also sixteen apart, and all four codes fall below 256.
		   		   		case 139:
		   		   			InputData = 155;
		   		   			break;
		   		   		case 155:
		   		   			InputData = 139;
		   		   			break;
		   		   		case 171:
		   		   			InputData = 187;
		   		   			break;
		   		   		case 187:
		   		   			InputData = 171;
		   		   			break;
		   		   		// From here on the codes lie above the single-byte range. 8249/8250,
		   		   		// 8261/8262, 8317/8318 and 8333/8334 are adjacent pairs: in each, the
		   		   		// smaller member maps up by one and the larger maps down by one.
		   		   		case 8249:
		   		   			InputData = 8250;
		   		   			break;
		   		   		case 8250:
		   		   			InputData = 8249;
		   		   			break;
		   		   		case 8261:
		   		   			InputData = 8262;
		   		   			break;
		   		   		case 8262:
		   		   			InputData = 8261;
		   		   			break;
		   		   		case 8317:
		   		   			InputData = 8318;
		   		   			break;
		   		   		case 8318:
		   		   			InputData = 8317;
		   		   			break;
		   		   		case 8333:
		   		   			InputData = 8334;
		   		   			break;
		   		   		case 8334:
		   		   			InputData = 8333;
		   		   			break;
		   		   		// A long run of adjacent pairs follows, from 8786 to 8945. The smaller
		   		   		// member is usually even but not always: 8847 and 8849 are odd. A rule
		   		   		// such as flipping the lowest bit would send 8847 to 8846 instead of the
		   		   		// listed 8848. Codes in the gaps, such as 8790 to 8803, have no case and
		   		   		// pass through unchanged.
		   		   		case 8786:
		   		   			InputData = 8787;
		   		   			break;
		   		   		case 8787:
		   		   			InputData = 8786;
		   		   			break;
		   		   		case 8788:
		   		   			InputData = 8789;
		   		   			break;
		   		   		case 8789:
		   		   			InputData = 8788;
		   		   			break;
		   		   		case 8804:
		   		   			InputData = 8805;
		   		   			break;
		   		   		case 8805:
		   		   			InputData = 8804;
		   		   			break;
		   		   		case 8806:
		   		   			InputData = 8807;
		   		   			break;
		   		   		case 8807:
		   		   			InputData = 8806;
		   		   			break;
		   		   		case 8808:
		   		   			InputData = 8809;
		   		   			break;
		   		   		case 8809:
		   		   			InputData = 8808;
		   		   			break;
		   		   		case 8810:
		   		   			InputData = 8811;
		   		   			break;
		   		   		case 8811:
		   		   			InputData = 8810;
		   		   			break;
		   		   		case 8818:
		   		   			InputData = 8819;
		   		   			break;
		   		   		case 8819:
		   		   			InputData = 8818;
		   		   			break;
		   		   		case 8820:
		   		   			InputData = 8821;
		   		   			break;
		   		   		case 8821:
		   		   			InputData = 8820;
		   		   			break;
		   		   		case 8822:
		   		   			InputData = 8823;
		   		   			break;
		   		   		case 8823:
		   		   			InputData = 8822;
		   		   			break;
		   		   		case 8824:
		   		   			InputData = 8825;
		   		   			break;
		   		   		case 8825:
		   		   			InputData = 8824;
		   		   			break;
		   		   		case 8826:
		   		   			InputData = 8827;
		   		   			break;
		   		   		case 8827:
		   		   			InputData = 8826;
		   		   			break;
		   		   		case 8828:
		   		   			InputData = 8829;
		   		   			break;
		   		   		case 8829:
		   		   			InputData = 8828;
		   		   			break;
		   		   		case 8830:
		   		   			InputData = 8831;
		   		   			break;
		   		   		case 8831:
		   		   			InputData = 8830;
		   		   			break;
		   		   		case 8832:
		   		   			InputData = 8833;
		   		   			break;
		   		   		case 8833:
		   		   			InputData = 8832;
		   		   			break;
		   		   		case 8834:
		   		   			InputData = 8835;
		   		   			break;
		   		   		case 8835:
		   		   			InputData = 8834;
		   		   			break;
		   		   		case 8836:
		   		   			InputData = 8837;
		   		   			break;
		   		   		case 8837:
		   		   			InputData = 8836;
		   		   			break;
		   		   		case 8838:
		   		   			InputData = 8839;
		   		   			break;
		   		   		case 8839:
		   		   			InputData = 8838;
		   		   			break;
		   		   		case 8840:
		   		   			InputData = 8841;
		   		   			break;
		   		   		case 8841:
		   		   			InputData = 8840;
		   		   			break;
		   		   		case 8842:
		   		   			InputData = 8843;
		   		   			break;
		   		   		case 8843:
		   		   			InputData = 8842;
		   		   			break;
		   		   		// 8847 pairs with 8848, and 8849 pairs with 8850. These odd lower members
		   		   		// break the even-start pattern of the neighbouring cases.
		   		   		case 8847:
		   		   			InputData = 8848;
		   		   			break;
		   		   		case 8848:
		   		   			InputData = 8847;
		   		   			break;
		   		   		case 8849:
		   		   			InputData = 8850;
		   		   			break;
		   		   		case 8850:
		   		   			InputData = 8849;
		   		   			break;
		   		   		case 8866:
		   		   			InputData = 8867;
		   		   			break;
		   		   		case 8867:
		   		   			InputData = 8866;
		   		   			break;
		   		   		case 8880:
		   		   			InputData = 8881;
		   		   			break;
		   		   		case 8881:
		   		   			InputData = 8880;
		   		   			break;
		   		   		case 8882:
		   		   			InputData = 8883;
		   		   			break;
		   		   		case 8883:
		   		   			InputData = 8882;
		   		   			break;
		   		   		case 8884:
		   		   			InputData = 8885;
		   		   			break;
		   		   		case 8885:
		   		   			InputData = 8884;
		   		   			break;
		   		   		case 8886:
		   		   			InputData = 8887;
		   		   			break;
		   		   		case 8887:
		   		   			InputData = 8886;
		   		   			break;
		   		   		// 8905/8906 and 8907/8908 are two more pairs whose smaller member is odd.
		   		   		// 8912/8913 goes back to an even start, and 8914 to 8917 have no case.
		   		   		case 8905:
		   		   			InputData = 8906;
		   		   			break;
		   		   		case 8906:
		   		   			InputData = 8905;
		   		   			break;
		   		   		case 8907:
		   		   			InputData = 8908;
		   		   			break;
		   		   		case 8908:
		   		   			InputData = 8907;
		   		   			break;
		   		   		case 8912:
		   		   			InputData = 8913;
		   		   			break;
		   		   		case 8913:
		   		   			InputData = 8912;
		   		   			break;
		   		   		case 8918:
		   		   			InputData = 8919;
		   		   			break;
		   		   		case 8919:
		   		   			InputData = 8918;
		   		   			break;
		   		   		case 8920:
		   		   			InputData = 8921;
		   		   			break;
		   		   		case 8921:
		   		   			InputData = 8920;
		   		   			break;
		   		   		case 8922:
		   		   			InputData = 8923;
		   		   			break;
		   		   		case 8923:
		   		   			InputData = 8922;
		   		   			break;
		   		   		case 8924:
		   		   			InputData = 8925;
		   		   			break;
		   		   		case 8925:
		   		   			InputData = 8924;
		   		   			break;
		   		   		case 8926:
		   		   			InputData = 8927;
		   		   			break;
		   		   		case 8927:
		   		   			InputData = 8926;
		   		   			break;
		   		   		case 8928:
		   		   			InputData = 8929;
		   		   			break;
		   		   		case 8929:
		   		   			InputData = 8928;
		   		   			break;
		   		   		case 8930:
		   		   			InputData = 8931;
		   		   			break;
		   		   		case 8931:
		   		   			InputData = 8930;
		   		   			break;
		   		   		case 8932:
		   		   			InputData = 8933;
		   		   			break;
		   		   		case 8933:
		   		   			InputData = 8932;
		   		   			break;
		   		   		case 8934:
		   		   			InputData = 8935;
		   		   			break;
		   		   		case 8935:
		   		   			InputData = 8934;
		   		   			break;
		   		   		case 8936:
		   		   			InputData = 8937;
		   		   			break;
		   		   		case 8937:
		   		   			InputData = 8936;
		   		   			break;
		   		   		case 8938:
		   		   			InputData = 8939;
		   		   			break;
		   		   		case 8939:
		   		   			InputData = 8938;
		   		   			break;
		   		   		case 8940:
		   		   			InputData = 8941;
		   		   			break;
		   		   		case 8941:
		   		   			InputData = 8940;
		   		   			break;
		   		   		case 8944:
		   		   			InputData = 8945;
		   		   			break;
		   		   		case 8945:
		   		   			InputData = 8944;
		   		   			break;
		   		   		// 8968/8969, 8970/8971 and 9001/9002 close this block. 9001 is odd, so
		   		   		// only the explicit case sends it to 9002.
		   		   		case 8968:
		   		   			InputData = 8969;
		   		   			break;
		   		   		case 8969:
		   		   			InputData = 8968;
		   		   			break;
		   		   		case 8970:
		   		   			InputData = 8971;
		   		   			break;
		   		   		case 8971:
		   		   			InputData = 8970;
		   		   			break;
		   		   		case 9001:
		   		   			InputData = 9002;
		   		   			break;
		   		   		case 9002:
		   		   			InputData = 9001;
		   		   			break;
		   		   		// Seven adjacent pairs run from 10088 to 10101. Each even code maps to the
		   		   		// next odd code and back; for example, 10094 gives 10095 and 10095 gives
		   		   		// 10094.
		   		   		case 10088:
		   		   			InputData = 10089;
		   		   			break;
		   		   		case 10089:
		   		   			InputData = 10088;
		   		   			break;
		   		   		case 10090:
		   		   			InputData = 10091;
		   		   			break;
		   		   		case 10091:
		   		   			InputData = 10090;
		   		   			break;
		   		   		case 10092:
		   		   			InputData = 10093;
		   		   			break;
		   		   		case 10093:
		   		   			InputData = 10092;
		   		   			break;
		   		   		case 10094:
		   		   			InputData = 10095;
		   		   			break;
		   		   		case 10095:
		   		   			InputData = 10094;
		   		   			break;
		   		   		case 10096:
		   		   			InputData = 10097;
		   		   			break;
		   		   		case 10097:
		   		   			InputData = 10096;
		   		   			break;
		   		   		case 10098:
		   		   			InputData = 10099;
		   		   			break;
		   		   		case 10099:
		   		   			InputData = 10098;
		   		   			break;
		   		   		case 10100:
		   		   			InputData = 10101;
		   		   			break;
		   		   		case 10101:
		   		   			InputData = 10100;
		   		   			break;
		   		   		// 10197/10198 and 10205/10206 start on odd codes, while 10210 to 10219
		   		   		// form five even-start pairs. Codes between them, such as 10199 or 10207,
		   		   		// have no case and return unchanged.
		   		   		case 10197:
		   		   			InputData = 10198;
		   		   			break;
		   		   		case 10198:
		   		   			InputData = 10197;
		   		   			break;
		   		   		case 10205:
		   		   			InputData = 10206;
		   		   			break;
		   		   		case 10206:
		   		   			InputData = 10205;
		   		   			break;
		   		   		case 10210:
		   		   			InputData = 10211;
		   		   			break;
		   		   		case 10211:
		   		   			InputData = 10210;
		   		   			break;
		   		   		case 10212:
		   		   			InputData = 10213;
		   		   			break;
		   		   		case 10213:
		   		   			InputData = 10212;
		   		   			break;
		   		   		case 10214:
		   		   			InputData = 10215;
		   		   			break;
		   		   		case 10215:
		   		   			InputData = 10214;
		   		   			break;
		   		   		case 10216:
		   		   			InputData = 10217;
		   		   			break;
		   		   		case 10217:
		   		   			InputData = 10216;
		   		   			break;
		   		   		case 10218:
		   		   			InputData = 10219;
		   		   			break;
		   		   		case 10219:
		   		   			InputData = 10218;
		   		   			break;
		   		   		// Eleven consecutive odd-start pairs cover every code from 10627 to 10648.
		   		   		// For example, 10633 gives 10634 and 10648 gives 10647.
		   		   		case 10627:
		   		   			InputData = 10628;
		   		   			break;
		   		   		case 10628:
		   		   			InputData = 10627;
		   		   			break;
		   		   		case 10629:
		   		   			InputData = 10630;
		   		   			break;
		   		   		case 10630:
		   		   			InputData = 10629;
		   		   			break;
		   		   		case 10631:
		   		   			InputData = 10632;
		   		   			break;
		   		   		case 10632:
		   		   			InputData = 10631;
		   		   			break;
		   		   		case 10633:
		   		   			InputData = 10634;
		   		   			break;
		   		   		case 10634:
		   		   			InputData = 10633;
		   		   			break;
		   		   		case 10635:
		   		   			InputData = 10636;
		   		   			break;
		   		   		case 10636:
		   		   			InputData = 10635;
		   		   			break;
		   		   		case 10637:
		   		   			InputData = 10638;
		   		   			break;
		   		   		case 10638:
		   		   			InputData = 10637;
		   		   			break;
		   		   		case 10639:
		   		   			InputData = 10640;
		   		   			break;
		   		   		case 10640:
		   		   			InputData = 10639;
		   		   			break;
		   		   		case 10641:
		   		   			InputData = 10642;
		   		   			break;
		   		   		case 10642:
		   		   			InputData = 10641;
		   		   			break;
		   		   		case 10643:
		   		   			InputData = 10644;
		   		   			break;
		   		   		case 10644:
		   		   			InputData = 10643;
		   		   			break;
		   		   		case 10645:
		   		   			InputData = 10646;
		   		   			break;
		   		   		case 10646:
		   		   			InputData = 10645;
		   		   			break;
		   		   		case 10647:
		   		   			InputData = 10648;
		   		   			break;
		   		   		case 10648:
		   		   			InputData = 10647;
		   		   			break;
		   		   		// 10688/10689 and 10692/10693 are separate even-start pairs. 10690 and
		   		   		// 10691 fall between them with no case, so they map to themselves.
		   		   		case 10688:
		   		   			InputData = 10689;
		   		   			break;
		   		   		case 10689:
		   		   			InputData = 10688;
		   		   			break;
		   		   		case 10692:
		   		   			InputData = 10693;
		   		   			break;
		   		   		case 10693:
		   		   			InputData = 10692;
		   		   			break;
		   		   		// 10703 to 10708 form three odd-start pairs. 10744/10745 and 10748/10749
		   		   		// are even-start pairs, and 10746 and 10747 have no case.
		   		   		case 10703:
		   		   			InputData = 10704;
		   		   			break;
		   		   		case 10704:
		   		   			InputData = 10703;
		   		   			break;
		   		   		case 10705:
		   		   			InputData = 10706;
		   		   			break;
		   		   		case 10706:
		   		   			InputData = 10705;
		   		   			break;
		   		   		case 10707:
		   		   			InputData = 10708;
		   		   			break;
		   		   		case 10708:
		   		   			InputData = 10707;
		   		   			break;
		   		   		case 10744:
		   		   			InputData = 10745;
		   		   			break;
		   		   		case 10745:
		   		   			InputData = 10744;
		   		   			break;
		   		   		case 10748:
		   		   			InputData = 10749;
		   		   			break;
		   		   		case 10749:
		   		   			InputData = 10748;
		   		   			break;
		   		   		// The largest run covers every code from 10873 to 10966 as 47 consecutive
		   		   		// odd-start pairs. For example, 10900 is the larger member of the pair
		   		   		// that begins at 10899, so it maps down to 10899.
		   		   		case 10873:
		   		   			InputData = 10874;
		   		   			break;
		   		   		case 10874:
		   		   			InputData = 10873;
		   		   			break;
		   		   		case 10875:
		   		   			InputData = 10876;
		   		   			break;
		   		   		case 10876:
		   		   			InputData = 10875;
		   		   			break;
		   		   		case 10877:
		   		   			InputData = 10878;
		   		   			break;
		   		   		case 10878:
		   		   			InputData = 10877;
		   		   			break;
		   		   		case 10879:
		   		   			InputData = 10880;
		   		   			break;
		   		   		case 10880:
		   		   			InputData = 10879;
		   		   			break;
		   		   		case 10881:
		   		   			InputData = 10882;
		   		   			break;
		   		   		case 10882:
		   		   			InputData = 10881;
		   		   			break;
		   		   		case 10883:
		   		   			InputData = 10884;
		   		   			break;
		   		   		case 10884:
		   		   			InputData = 10883;
		   		   			break;
		   		   		case 10885:
		   		   			InputData = 10886;
		   		   			break;
		   		   		case 10886:
		   		   			InputData = 10885;
		   		   			break;
		   		   		case 10887:
		   		   			InputData = 10888;
		   		   			break;
		   		   		case 10888:
		   		   			InputData = 10887;
		   		   			break;
		   		   		case 10889:
		   		   			InputData = 10890;
		   		   			break;
		   		   		case 10890:
		   		   			InputData = 10889;
		   		   			break;
		   		   		case 10891:
		   		   			InputData = 10892;
		   		   			break;
		   		   		case 10892:
		   		   			InputData = 10891;
		   		   			break;
		   		   		case 10893:
		   		   			InputData = 10894;
		   		   			break;
		   		   		case 10894:
		   		   			InputData = 10893;
		   		   			break;
		   		   		case 10895:
		   		   			InputData = 10896;
		   		   			break;
		   		   		case 10896:
		   		   			InputData = 10895;
		   		   			break;
		   		   		case 10897:
		   		   			InputData = 10898;
		   		   			break;
		   		   		case 10898:
		   		   			InputData = 10897;
		   		   			break;
		   		   		case 10899:
		   		   			InputData = 10900;
		   		   			break;
		   		   		case 10900:
		   		   			InputData = 10899;
		   		   			break;
		   		   		case 10901:
		   		   			InputData = 10902;
		   		   			break;
		   		   		case 10902:
		   		   			InputData = 10901;
		   		   			break;
		   		   		case 10903:
		   		   			InputData = 10904;
		   		   			break;
		   		   		case 10904:
		   		   			InputData = 10903;
		   		   			break;
		   		   		case 10905:
		   		   			InputData = 10906;
		   		   			break;
		   		   		case 10906:
		   		   			InputData = 10905;
		   		   			break;
		   		   		case 10907:
		   		   			InputData = 10908;
		   		   			break;
		   		   		case 10908:
		   		   			InputData = 10907;
		   		   			break;
		   		   		case 10909:
		   		   			InputData = 10910;
		   		   			break;
		   		   		case 10910:
		   		   			InputData = 10909;
		   		   			break;
		   		   		case 10911:
		   		   			InputData = 10912;
		   		   			break;
		   		   		case 10912:
		   		   			InputData = 10911;
		   		   			break;
		   		   		case 10913:
		   		   			InputData = 10914;
		   		   			break;
		   		   		case 10914:
		   		   			InputData = 10913;
		   		   			break;
		   		   		case 10915:
		   		   			InputData = 10916;
		   		   			break;
		   		   		case 10916:
		   		   			InputData = 10915;
		   		   			break;
		   		   		case 10917:
		   		   			InputData = 10918;
		   		   			break;
		   		   		case 10918:
		   		   			InputData = 10917;
		   		   			break;
		   		   		case 10919:
		   		   			InputData = 10920;
		   		   			break;
		   		   		case 10920:
		   		   			InputData = 10919;
		   		   			break;
		   		   		case 10921:
		   		   			InputData = 10922;
		   		   			break;
		   		   		case 10922:
		   		   			InputData = 10921;
		   		   			break;
		   		   		case 10923:
		   		   			InputData = 10924;
		   		   			break;
		   		   		case 10924:
		   		   			InputData = 10923;
		   		   			break;
		   		   		case 10925:
		   		   			InputData = 10926;
		   		   			break;
		   		   		case 10926:
		   		   			InputData = 10925;
		   		   			break;
		   		   		case 10927:
		   		   			InputData = 10928;
		   		   			break;
		   		   		case 10928:
		   		   			InputData = 10927;
		   		   			break;
		   		   		case 10929:
		   		   			InputData = 10930;
		   		   			break;
		   		   		case 10930:
		   		   			InputData = 10929;
		   		   			break;
		   		   		case 10931:
		   		   			InputData = 10932;
		   		   			break;
		   		   		case 10932:
		   		   			InputData = 10931;
		   		   			break;
		   		   		case 10933:
		   		   			InputData = 10934;
		   		   			break;
		   		   		case 10934:
		   		   			InputData = 10933;
		   		   			break;
		   		   		case 10935:
		   		   			InputData = 10936;
		   		   			break;
		   		   		case 10936:
		   		   			InputData = 10935;
		   		   			break;
		   		   		case 10937:
		   		   			InputData = 10938;
		   		   			break;
		   		   		case 10938:
		   		   			InputData = 10937;
		   		   			break;
		   		   		case 10939:
		   		   			InputData = 10940;
		   		   			break;
		   		   		case 10940:
		   		   			InputData = 10939;
		   		   			break;
		   		   		case 10941:
		   		   			InputData = 10942;
		   		   			break;
		   		   		case 10942:
		   		   			InputData = 10941;
		   		   			break;
		   		   		case 10943:
		   		   			InputData = 10944;
		   		   			break;
		   		   		case 10944:
		   		   			InputData = 10943;
		   		   			break;
		   		   		case 10945:
		   		   			InputData = 10946;
		   		   			break;
		   		   		case 10946:
		   		   			InputData = 10945;
		   		   			break;
		   		   		case 10947:
		   		   			InputData = 10948;
		   		   			break;
		   		   		case 10948:
		   		   			InputData = 10947;
		   		   			break;
		   		   		case 10949:
		   		   			InputData = 10950;
		   		   			break;
		   		   		case 10950:
		   		   			InputData = 10949;
		   		   			break;
		   		   		case 10951:
		   		   			InputData = 10952;
		   		   			break;
		   		   		case 10952:
		   		   			InputData = 10951;
		   		   			break;
		   		   		case 10953:
		   		   			InputData = 10954;
		   		   			break;
		   		   		case 10954:
		   		   			InputData = 10953;
		   		   			break;
		   		   		case 10955:
		   		   			InputData = 10956;
		   		   			break;
		   		   		case 10956:
		   		   			InputData = 10955;
		   		   			break;
		   		   		case 10957:
		   		   			InputData = 10958;
		   		   			break;
		   		   		case 10958:
		   		   			InputData = 10957;
		   		   			break;
		   		   		case 10959:
		   		   			InputData = 10960;
		   		   			break;
		   		   		case 10960:
		   		   			InputData = 10959;
		   		   			break;
		   		   		case 10961:
		   		   			InputData = 10962;
		   		   			break;
		   		   		case 10962:
		   		   			InputData = 10961;
		   		   			break;
		   		   		case 10963:
		   		   			InputData = 10964;
		   		   			break;
		   		   		case 10964:
		   		   			InputData = 10963;
		   		   			break;
		   		   		case 10965:
		   		   			InputData = 10966;
		   		   			break;
		   		   		case 10966:
		   		   			InputData = 10965;
		   		   			break;
		   		   		// 10988/10989, 10999/11000 and 11001/11002 are scattered odd-start pairs.
		   		   		// Codes between 10967 and 10987 have no case.
		   		   		case 10988:
		   		   			InputData = 10989;
		   		   			break;
		   		   		case 10989:
		   		   			InputData = 10988;
		   		   			break;
		   		   		case 10999:
		   		   			InputData = 11000;
		   		   			break;
		   		   		case 11000:
		   		   			InputData = 10999;
		   		   			break;
		   		   		case 11001:
		   		   			InputData = 11002;
		   		   			break;
		   		   		case 11002:
		   		   			InputData = 11001;
		   		   			break;
		   		   		// Five even-start pairs cover 12296 to 12305, and four more cover 12308 to
		   		   		// 12315. 12306 and 12307 have no case and pass through unchanged.
		   		   		case 12296:
		   		   			InputData = 12297;
		   		   			break;
		   		   		case 12297:
		   		   			InputData = 12296;
		   		   			break;
		   		   		case 12298:
		   		   			InputData = 12299;
		   		   			break;
		   		   		case 12299:
		   		   			InputData = 12298;
		   		   			break;
		   		   		case 12300:
		   		   			InputData = 12301;
		   		   			break;
		   		   		case 12301:
		   		   			InputData = 12300;
		   		   			break;
		   		   		case 12302:
		   		   			InputData = 12303;
		   		   			break;
		   		   		case 12303:
		   		   			InputData = 12302;
		   		   			break;
		   		   		case 12304:
		   		   			InputData = 12305;
		   		   			break;
		   		   		case 12305:
		   		   			InputData = 12304;
		   		   			break;
		   		   		case 12308:
		   		   			InputData = 12309;
		   		   			break;
		   		   		case 12309:
		   		   			InputData = 12308;
		   		   			break;
		   		   		case 12310:
		   		   			InputData = 12311;
		   		   			break;
		   		   		case 12311:
		   		   			InputData = 12310;
		   		   			break;
		   		   		case 12312:
		   		   			InputData = 12313;
		   		   			break;
		   		   		case 12313:
		   		   			InputData = 12312;
		   		   			break;
		   		   		case 12314:
		   		   			InputData = 12315;
		   		   			break;
		   		   		case 12315:
		   		   			InputData = 12314;
		   		   			break;
		   		   		// 65113 to 65118 form three odd-start pairs, and 65124/65125 is an
		   		   		// even-start pair. 65119 to 65123 map to themselves.
		   		   		case 65113:
		   		   			InputData = 65114;
		   		   			break;
		   		   		case 65114:
		   		   			InputData = 65113;
		   		   			break;
		   		   		case 65115:
		   		   			InputData = 65116;
		   		   			break;
		   		   		case 65116:
		   		   			InputData = 65115;
		   		   			break;
		   		   		case 65117:
		   		   			InputData = 65118;
		   		   			break;
		   		   		case 65118:
		   		   			InputData = 65117;
		   		   			break;
		   		   		case 65124:
		   		   			InputData = 65125;
		   		   			break;
		   		   		case 65125:
		   		   			InputData = 65124;
		   		   			break;
		   		   		// 65288/65289 is adjacent, but 65308/65310, 65339/65341 and 65371/65373
		   		   		// are each two apart. Their middle codes, 65309, 65340 and 65372, are not
		   		   		// in the table and map to themselves.
		   		   		case 65288:
		   		   			InputData = 65289;
		   		   			break;
		   		   		case 65289:
		   		   			InputData = 65288;
		   		   			break;
		   		   		case 65308:
		   		   			InputData = 65310;
		   		   			break;
		   		   		case 65310:
		   		   			InputData = 65308;
		   		   			break;
		   		   		case 65339:
		   		   			InputData = 65341;
		   		   			break;
		   		   		case 65341:
		   		   			InputData = 65339;
		   		   			break;
		   		   		case 65371:
		   		   			InputData = 65373;
		   		   			break;
		   		   		case 65373:
		   		   			InputData = 65371;
		   		   			break;
		   		   		// 65375/65376 and 65378/65379 are the last pairs, with 65377 between them
		   		   		// unmapped. 65379 is the largest code the table knows, so every value
		   		   		// above it is returned as given.
		   		   		case 65375:
		   		   			InputData = 65376;
		   		   			break;
		   		   		case 65376:
		   		   			InputData = 65375;
		   		   			break;
		   		   		case 65378:
		   		   			InputData = 65379;
		   		   			break;
		   		   		case 65379:
		   		   			InputData = 65378;
		   		   			break;
		   		   		}
		   		   		
		   		   		// Returns the partner set by the matching case, or the original argument
		   		   		// when no case matched. The result is therefore always the input itself or
		   		   		// one of the listed codes: 41 returns 40, while 65 returns 65.
		   		   		return InputData;
		   		   }
		   		    }

           }
