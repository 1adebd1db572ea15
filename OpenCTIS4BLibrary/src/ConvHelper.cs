/*
 * Static helpers that turn a Lync client Conversation into debug log output and pick one remote
 * party's URI out of it. PropAsString is the shared formatter that every logged value passes
 * through, so an absent value shows as a dash instead of an empty field. logItFull writes a long
 * dump of conversation properties, modality states, the self participant and each participant,
 * while logConversation writes a short summary with one line per participant. getURIFromConv walks
 * the participants and returns the first non-self one's contact URI or display name. The logging
 * and URI methods catch every exception and report it at error level, so a failing property read
 * never reaches the caller; the only shared state is the static logger.
 */
namespace OpenCTIS4BLibrary {
    using log4net;
    using Microsoft.Lync.Model;
    using Microsoft.Lync.Model.Conversation;
    using System;
    using System.Reflection;

    /// <summary>
    /// Helper class to handle Microsoft Lync/Skype for Business Modality Conversation.
    /// A Modality is one of the multiple channels for communication in a Conversation.
    /// </summary>
    public class ConvHelper {
        // ##########################################################################################
        // Private attribute ########################################################################
        // ##########################################################################################
        private static ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        // ##########################################################################################
        // Public methods ###########################################################################
        // ##########################################################################################
        /// <summary>
        /// Helper function to stringify the property value
        /// </summary>
        /// <param name="o">The property object</param>
        /// <returns>The stringified value</returns>
        public static string PropAsString(object o) {
            // A null value maps to "-" and anything else to its own ToString, so a missing
            // property is still visible in the log. For example, null gives "-" and a boxed
            // boolean true gives "True".
            if (o == null) {
                return "-";
            } else {
                return o.ToString();
            }
        }

        /// <summary>
        /// Method to debug log the content of the conversation
        /// </summary>
        /// <param name="conv">The conversation to be logged</param>
        /// <param name="msg">A note telling the circumstances of this log trigger</param>
        public static void logItFull(Conversation conv, string msg) {
            // Everything sits inside one try, so an exception from any property read ends the dump
            // early but is only logged, and the lines already written stay in the log. A null conv
            // still writes the first header line at 42, and then the access to conv.Properties
            // throws into the catch below.
            try {
                log.Debug("Conversation object " + msg);
                log.Debug(" -- Properties");
                log.Debug("  Id:                                 " + PropAsString(conv.Properties[ConversationProperty.Id]));
                log.Debug("  Subject:                            " + PropAsString(conv.Properties[ConversationProperty.Subject]));
                log.Debug("  Importance:                         " + PropAsString(conv.Properties[ConversationProperty.Importance]));
                log.Debug("  TransferredBy:                      " + PropAsString(conv.Properties[ConversationProperty.TransferredBy]));
                log.Debug("  Replaced:                           " + PropAsString(conv.Properties[ConversationProperty.Replaced]));
                log.Debug("  ConferencingUri:                    " + PropAsString(conv.Properties[ConversationProperty.ConferencingUri]));
                log.Debug("  RepresentedBy:                      " + PropAsString(conv.Properties[ConversationProperty.RepresentedBy]));
                log.Debug("  ConferenceInviterRepresentationInfo:" + PropAsString(conv.Properties[ConversationProperty.ConferenceInviterRepresentationInfo]));
                log.Debug("  FollowUp:                           " + PropAsString(conv.Properties[ConversationProperty.FollowUp]));
                log.Debug("  ConferenceAcceptingParticipant:     " + PropAsString(conv.Properties[ConversationProperty.ConferenceAcceptingParticipant]));
                log.Debug("  AcceptanceState:                    " + PropAsString(conv.Properties[ConversationProperty.AcceptanceState]));
                log.Debug("  IsUsbConversation:                  " + PropAsString(conv.Properties[ConversationProperty.IsUsbConversation]));
                log.Debug("  AutoTerminateOnIdle:                " + PropAsString(conv.Properties[ConversationProperty.AutoTerminateOnIdle]));
                log.Debug("  ConferenceEscalationProgress:       " + PropAsString(conv.Properties[ConversationProperty.ConferenceEscalationProgress]));
                log.Debug("  ConferenceEscalationResult:         " + PropAsString(conv.Properties[ConversationProperty.ConferenceEscalationResult]));
                log.Debug("  ConferencingInvitedModes:           " + PropAsString(conv.Properties[ConversationProperty.ConferencingInvitedModes]));
                log.Debug("  Inviter:                            " + PropAsString(conv.Properties[ConversationProperty.Inviter]));
                log.Debug("  ConferencingLocked:                 " + PropAsString(conv.Properties[ConversationProperty.ConferencingLocked]));
                log.Debug("  ConferencingFirstInstantMessage:    " + PropAsString(conv.Properties[ConversationProperty.ConferencingFirstInstantMessage]));
                log.Debug("  ConferenceAccessInformation:        " + PropAsString(conv.Properties[ConversationProperty.ConferenceAccessInformation]));
                log.Debug("  ConferencingAccessType:             " + PropAsString(conv.Properties[ConversationProperty.ConferencingAccessType]));
                log.Debug("  CallParkOrbit:                      " + PropAsString(conv.Properties[ConversationProperty.CallParkOrbit]));
                log.Debug("  ConferenceDisclaimer:               " + PropAsString(conv.Properties[ConversationProperty.ConferenceDisclaimer]));
                log.Debug("  ConferenceDisclaimerAccepted:       " + PropAsString(conv.Properties[ConversationProperty.ConferenceDisclaimerAccepted]));
                log.Debug("  ConferenceTerminateOnLeave:         " + PropAsString(conv.Properties[ConversationProperty.ConferenceTerminateOnLeave]));
                log.Debug(" -- Modalities");
                // AudioVideo and InstantMessage log the modality's State, while Invalid and None
                // log the modality object itself through its ToString.
                log.Debug("  AudioVideo:     " + PropAsString(conv.Modalities[ModalityTypes.AudioVideo].State));
                log.Debug("  InstantMessage: " + PropAsString(conv.Modalities[ModalityTypes.InstantMessage].State));
                log.Debug("  Invalid:        " + PropAsString(conv.Modalities[ModalityTypes.Invalid]));
                log.Debug("  None:           " + PropAsString(conv.Modalities[ModalityTypes.None]));
                log.Debug(" -- SelfParticipants");
                // SelfParticipant is checked for null before its properties are read; when it is
                // null a single "None set!" line takes the place of the whole block.
                if (conv.SelfParticipant != null) {
                    log.Debug("      Name:                   " + PropAsString(conv.SelfParticipant.Properties[ParticipantProperty.DisplayName]));
                    log.Debug("      IsSelf:                 " + PropAsString(conv.SelfParticipant.IsSelf));
                    log.Debug("      IsMuted:                " + PropAsString(conv.SelfParticipant.IsMuted));
                    log.Debug("      ParkedCall:             " + PropAsString(conv.SelfParticipant.Properties[ParticipantProperty.ParkedCall]));
                    log.Debug("      IsAnonymous:            " + PropAsString(conv.SelfParticipant.Properties[ParticipantProperty.IsAnonymous]));
                    log.Debug("      IsAuthenticated:        " + PropAsString(conv.SelfParticipant.Properties[ParticipantProperty.IsAuthenticated]));
                    log.Debug("      IsCallParkService:      " + PropAsString(conv.SelfParticipant.Properties[ParticipantProperty.IsCallParkService]));
                    log.Debug("      IsInLobby:              " + PropAsString(conv.SelfParticipant.Properties[ParticipantProperty.IsInLobby]));
                    log.Debug("      IsLeader:               " + PropAsString(conv.SelfParticipant.Properties[ParticipantProperty.IsLeader]));
                    log.Debug("      IsRecording:            " + PropAsString(conv.SelfParticipant.Properties[ParticipantProperty.IsRecording]));
                    log.Debug("      ParkedCall:             " + PropAsString(conv.SelfParticipant.Properties[ParticipantProperty.ParkedCall]));
                    log.Debug("      ReferredByUri:          " + PropAsString(conv.SelfParticipant.Properties[ParticipantProperty.ReferredByUri]));
                    log.Debug("      RepresentedBy:          " + PropAsString(conv.SelfParticipant.Properties[ParticipantProperty.RepresentedBy]));
                    log.Debug("      SoftMuteChangeInitiator:" + PropAsString(conv.SelfParticipant.Properties[ParticipantProperty.SoftMuteChangeInitiator]));
                    log.Debug("      AudioVideo:             " + PropAsString(conv.SelfParticipant.Modalities[ModalityTypes.AudioVideo].State));
                    log.Debug("      InstantMessage:         " + PropAsString(conv.SelfParticipant.Modalities[ModalityTypes.InstantMessage].State));
                    log.Debug("      Invalid:                " + PropAsString(conv.SelfParticipant.Modalities[ModalityTypes.Invalid]));
                    log.Debug("      None:                   " + PropAsString(conv.SelfParticipant.Modalities[ModalityTypes.None]));
                } else {
                    log.Debug("      None set!");
                }
                log.Debug(" -- Participants");
                // The count is logged before the loop, so a reader can check the numbered entries
                // below against it.
                log.Debug("  No of Participants: " + conv.Participants.Count);
                int count = 0;
                foreach (Participant participant in conv.Participants) {
                    // The counter is incremented before it is logged, so numbering is 1-based: the
                    // first participant appears as "Participant 1".
                    count++;
                    log.Debug("    Participant " + count + ": ");
                    log.Debug("      Name:                   " + PropAsString(participant.Properties[ParticipantProperty.DisplayName]));
                    log.Debug("      IsSelf:                 " + PropAsString(participant.IsSelf));
                    log.Debug("      IsMuted:                " + PropAsString(participant.IsMuted));
                    log.Debug("      ParkedCall:             " + PropAsString(participant.Properties[ParticipantProperty.ParkedCall]));
                    log.Debug("      IsAnonymous:            " + PropAsString(participant.Properties[ParticipantProperty.IsAnonymous]));
                    log.Debug("      IsAuthenticated:        " + PropAsString(participant.Properties[ParticipantProperty.IsAuthenticated]));
                    log.Debug("      IsCallParkService:      " + PropAsString(participant.Properties[ParticipantProperty.IsCallParkService]));
                    log.Debug("      IsInLobby:              " + PropAsString(participant.Properties[ParticipantProperty.IsInLobby]));
                    log.Debug("      IsLeader:               " + PropAsString(participant.Properties[ParticipantProperty.IsLeader]));
                    log.Debug("      IsRecording:            " + PropAsString(participant.Properties[ParticipantProperty.IsRecording]));
                    log.Debug("      ParkedCall:             " + PropAsString(participant.Properties[ParticipantProperty.ParkedCall]));
                    log.Debug("      ReferredByUri:          " + PropAsString(participant.Properties[ParticipantProperty.ReferredByUri]));
                    log.Debug("      RepresentedBy:          " + PropAsString(participant.Properties[ParticipantProperty.RepresentedBy]));
                    log.Debug("      AudioVideo:             " + PropAsString(participant.Modalities[ModalityTypes.AudioVideo].State));
                    log.Debug("      InstantMessage:         " + PropAsString(participant.Modalities[ModalityTypes.InstantMessage].State));
                    log.Debug("      Invalid:                " + PropAsString(participant.Modalities[ModalityTypes.Invalid]));
                    log.Debug("      None:                   " + PropAsString(participant.Modalities[ModalityTypes.None]));
                }
                // The conversation's overall State is logged after all participants, just before
                // the separator line that closes this dump.
                log.Debug("  State " + PropAsString(conv.State));
                log.Debug(" - - - - - - - - - - - - - - - - - - - - - - - ");
            } catch (Exception e) {
                // The exception is passed to log4net as a separate argument, so its details are
                // recorded together with the message.
                log.Error("Error logging conversation", e);
            }
        }

        /// <summary>
        /// Getting an URI for "the" remote party in the conversation
        /// </summary>
        /// <param name="conv">Conversation to be checked for the URI</param>
        /// <returns>The URI as a String</returns>
        public static string getURIFromConv(Conversation conv) {
            // The result starts empty and stays empty when conv is null, when no participant has
            // IsSelf false, or when an exception happens before any value is assigned.
            string uri = "";
            try {
                if (conv != null) {
                    int count = 0;
                    // Every participant is visited even after a URI has been found, because each
                    // remote participant is also logged on the way.
                    foreach (Participant participant in conv.Participants) {
                        // Only participants whose IsSelf is false count as remote parties; the
                        // local user is skipped entirely and neither counted nor logged.
                        if (!participant.IsSelf) {
                            string remoteUri = "";
                            // The contact's Uri is preferred; Contact is null-checked first, so
                            // remoteUri stays empty when there is no contact.
                            if (participant.Contact != null) {
                                remoteUri = participant.Contact.Uri;
                            }
                            // When no usable contact URI exists, the display name takes its place
                            // through PropAsString. A participant with no contact and a null
                            // display name therefore yields "-", not an empty string.
                            if (String.IsNullOrEmpty(remoteUri)) {
                                remoteUri = PropAsString(participant.Properties[ParticipantProperty.DisplayName]);
                            }
                            // This count includes only remote participants, so its numbers can
                            // differ from the numbering in logItFull, which also counts the self
                            // participant.
                            count++;
                            string name = PropAsString(participant.Properties[ParticipantProperty.DisplayName]);
                            log.Debug("    Participant " + count + " : " + remoteUri + " (" + name + ")  in state " + PropAsString(participant.Modalities[ModalityTypes.AudioVideo].State));
                            // Only the first non-empty value is kept. With participants self, A
                            // with contact URI "sip:a" and B, the method returns "sip:a" and logs
                            // A as participant 1 and B as participant 2. A "-" fallback counts as
                            // non-empty, so it can win over a real URI of a later participant.
                            if (String.IsNullOrEmpty(uri)) {
                                uri = remoteUri;
                            }
                        }
                    }
                } else {
                    // A null conversation is reported at warning level, and the empty string is
                    // returned.
                    log.Warn("No conversation to extract an uri!");
                }
            } catch (Exception e) {
                // After an exception the method still returns uri as it stands, so a value taken
                // from an earlier participant survives a failure on a later one.
                log.Error("Error extracting uri fom conversation", e);
            }
            return uri;
        }

        ///<summary>
        /// Method to log the content of the conversation
        /// </summary>
        /// <param name="conv">The conversation to be logged</param>
        /// <param name="msg">A note telling the circumstances of this log trigger</param>
        internal static void logConversation(Conversation conv, string msg) {
            // Shorter counterpart of logItFull: one line for the conversation and one per
            // participant, with the same error handling that catches and logs every exception.
            try {
                if (conv != null) {
                    log.Debug("Conversation object: " + msg);
                    // p e r   c o n v e r s a t i o n
                    string uri = PropAsString(conv.Properties[ConversationProperty.Id]);
                    // The conversation Id is logged together with the overall conversation State
                    // and the AudioVideo modality State, joined by a slash.
                    log.Debug("  " + uri + " is in state " + PropAsString(conv.State) + "/" + PropAsString(conv.Modalities[ModalityTypes.AudioVideo].State));
                    // p e r   p a r t i c i p a n t
                    int count = 0;
                    // Unlike getURIFromConv, this loop logs every participant, the local user
                    // included, and numbers them from 1 in the order of the collection.
                    foreach (Participant participant in conv.Participants) {
                        count++;
                        string suffix = "";
                        string partUri = "";
                        // The local user is marked with " (me)" instead of being skipped, so the
                        // summary shows who is who.
                        if (participant.IsSelf) {
                            suffix = " (me)";
                        }
                        // There is no display name fallback here: partUri stays empty when Contact
                        // is null, and the display name is logged separately in parentheses.
                        if (participant.Contact != null) {
                            partUri = participant.Contact.Uri;
                        }
                        log.Debug("    Participant " + count + " : " + partUri + " (" + PropAsString(participant.Properties[ParticipantProperty.DisplayName]) + ") " + suffix + " in state " + PropAsString(participant.Modalities[ModalityTypes.AudioVideo].State));
                    }
                } else {
                    // A null conversation gets a single "EMPTY!" line in place of the details, so
                    // the caller's note still reaches the log.
                    log.Debug("Conversation object: " + msg + " is EMPTY!");
                }
                // The separator is written after both branches, so every call, a null conversation
                // included, ends its block the same way.
                log.Debug(" - - - - - - - - - - - - - - - - - - - - - - - ");
            } catch (Exception e) {
                log.Error("Error logging conversation", e);
            }
        }

        /// <summary>
        /// Returns the given URI for use as S4B URI; it is passed through unchanged
        /// </summary>
        /// <param name="uri">The URI to fit</param>
        /// <returns>The given URI</returns>
        internal static string FitAsS4BURI(string uri) {
            // The input is returned as is, with no checks or changes; a null uri comes back as
            // null and an empty one as empty.
            return uri;
        }
    } // cls
} // ns
