// Namespace the wizard's files import; it holds what the pre-scan analyzer reads (it comes with the
// analyzer's issue).
namespace NetworkAssessmentParser { }
