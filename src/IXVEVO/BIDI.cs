namespace IXVEVO {
    partial class BIDI {
    }
}
